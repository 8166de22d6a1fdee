/*
 * Turns the star tags on the player's equipped clothes into like-boost multipliers. After
 * Initialize, the equipped tag lists are re-read whenever the equipped tags change or the
 * streaming theme changes after its first value. Those lists are parsed into ClothStars entries
 * and summed into normal, location and total star counts. StarsToLikeBonus maps each count to one
 * of the public multiplier properties. Gym and nightclub stars count only when their type name
 * contains the current streaming theme, and the injected root object owns all subscriptions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;

public class ClothStarsService : IInitializable
{
    // Inject
    [Inject]
    GameService game;
    [Inject(Id = "Root")] // Subscriptions are cleaned by the Root Game Object
    public GameObject root;

    // Consts
    const int MAX_LOCATIONS_STARS = 5;
    const int MAX_NORMAL_STARS = 5;
    const int CLOTH_CATEGORIES_AMOUNT_FOR_NORMAL_STARS = 5;

    // Streams
    public ReactiveProperty<float> NormalLikeboostMultiplier = new ReactiveProperty<float>(1);
    public ReactiveProperty<float> LocationLikeboostMultiplier = new ReactiveProperty<float>(1);
    public ReactiveProperty<float> TotalLikeboostMultiplier = new ReactiveProperty<float>(1);
    /// <summary>
    /// A placeholder that never emits until Initialize replaces it; the three count streams below
    /// stay null before Initialize.
    /// </summary>
    ReactiveProperty<List<ClothStars>> clothStarStatus = Observable.Never<List<ClothStars>>().ToReactiveProperty();
    IObservable<int> normalStarStatus;
    IObservable<int> locationStarStatus;
    IObservable<int> totalStarStatus;

    // Other
    int maxStarAmount = 50;

    public void Initialize()
    {
        // Player's equipped clothes.
        clothStarStatus =
            game.EquippedTags
                .Select(et => et.Values.ToList())
                .Merge(
                    game.Player.StreamingTheme.Skip(1)
                        .Select(_ => game.EquippedTags.Value.Values.ToList())
                )
                .Select(equippedList => calculateClothesStarStatus(equippedList))
                .ToReactiveProperty();

        // Sums only plain Stars entries; the seed of 0 makes an empty list give 0.
        normalStarStatus = clothStarStatus
            .Select(items => items.Where(itm => itm.Type == ClothStarsType.Stars).Select(itm => itm.Amount).Aggregate(0, (a, b) => a + b));

        // Gym and nightclub entries have already been filtered to the current location by
        // getClothesStarsForTags, so this counts only matching bonus stars.
        locationStarStatus = clothStarStatus
            .Select(items => items.Where(itm => itm.Type == ClothStarsType.GymStars || itm.Type == ClothStarsType.NightclubStars).Select(itm => itm.Amount).Aggregate(0, (a, b) => a + b));

        // The total is the sum of the latest normal and location counts.
        totalStarStatus = normalStarStatus.CombineLatest(locationStarStatus, (a, b) => a + b);

        normalStarStatus
            .Subscribe(nss => NormalLikeboostMultiplier.Value = StarsToLikeBonus(nss))
            .AddTo(root);
        locationStarStatus
            .Subscribe(lss => LocationLikeboostMultiplier.Value = StarsToLikeBonus(lss))
            .AddTo(root);
        totalStarStatus
            .Subscribe(tss => TotalLikeboostMultiplier.Value = StarsToLikeBonus(tss))
            .AddTo(root);
    }

    // Helper Methods
    public float StarsToLikeBonus(float stars)
    {
        // The bonus grows linearly with stars: with maxStarAmount 50 and MaxClothLikeBonusX 1, 10
        // stars give 1 + 10 / 50 × 1 = 1.2. The division is in float because stars is a float.
        float likeBonus = 1 + stars / maxStarAmount * game.settings.MaxClothLikeBonusX;
        return likeBonus;
    }

    List<ClothStars> calculateClothesStarStatus(List<List<string>> tagLists) {
        List<ClothStars> clothStars = new List<ClothStars>();
        for (int i = 0; i < tagLists.Count; i++)
        {
            List<string> tags = tagLists[i];
            clothStars.AddRange(getClothesStarsForTags(tags));
        }
        return clothStars;
    }

    /// <summary>
    /// Passing checkLocation as false keeps bonus stars whatever the current theme is.
    /// </summary>
    public List<ClothStars> getClothesStarsForTags(List<string> tagList, bool checkLocation = true) {
        List<ClothStars> clothStars = new List<ClothStars>();
        for (int i = 0; i < tagList.Count; i++)
        {
            // Does the current tag contain a Star? If not, skip.
            var stars = parseClothStars(tagList[i]);
            if (stars == null) continue;

            // Is the star a bonus star? If so, is it the correct bonus? If not, skip.
            if (stars.isBonusStar() && checkLocation && !tagMatchesCurrentLocation(stars))
                continue;

            clothStars.Add(stars);
        }
        return clothStars;
    }

    bool tagMatchesCurrentLocation(ClothStars cs) {
        // Matching is a substring test on the enum name, so a theme value "Gym" matches GymStars.
        return cs.Type.ToString().Contains(game.Player.StreamingTheme.Value);
    }

    ClothStars parseClothStars(string tag) {
        if (!string.IsNullOrEmpty(tag) && tag.Contains("Stars")) {
            // Tags are split on 'X': the first part must name a ClothStarsType and the second part
            // gives the amount, so "StarsX3" becomes Stars with 3.
            var tsv = tag.Split("X".ToCharArray());
            ClothStarsType starType = tsv.asEnum(0, tsv.toError<ClothStarsType>());
            int starAmount = tsv.asInt(1, tsv.toError<int>());
            return new ClothStars(starType, starAmount);
        } else
            return null;

    }
}

public static class ClothStarsExt {
    public static bool isBonusStar(this ClothStars cs) {
        switch (cs.Type) {
                case ClothStarsType.GymStars:
                    return true;
                case ClothStarsType.NightclubStars:
                    // Makes NightclubStars share the GymStars result, so both count as bonus
                    // stars.
                    goto case ClothStarsType.GymStars;
                default:
                    return false;
        }
    }
}

public class ClothStars {
    public ClothStarsType Type;
    public int Amount;

    public ClothStars(ClothStarsType t, int a) {
        Type = t;
        Amount = a;
    }
}
