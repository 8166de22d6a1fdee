/*
 * Loads offer definitions from the "offers" TSV resource and decides when an offer starts, which
 * one is current and how long it lasts, with PlayerData holding the stored id and remaining
 * seconds. OfferOn is derived from the timer, so setting OfferTimer above zero starts an offer and
 * driving it to zero ends it, which clears the current id and data. Init runs at injection, before
 * Initialize, and must do so because the bindings need Items and OfferOn. A one-second interval
 * counts the timer down, and time spent away is subtracted at startup and on resume. Offers start
 * after the second lifetime boss or on location changes after a prestige, skipping bundles whose
 * cloth the player already owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using TSVParser;

/// <summary>
/// One offer row; EMPTY is a shared instance meaning "no offer", and code compares against it by
/// reference, not by content.
/// </summary>
public class OfferData
{
    public string id;
    public string BundleID;
    public string OldPriceBundleID;
    public float OfferDuration;
    public string LocTitle;
    public string LocText;

    private string maleClothID;
    private string femaleClothID;

    public OfferData() {}
    public static OfferData EMPTY = new OfferData();

    public OfferData(string id, string bid, string obid, string moid, string foid, float d, string title, string text)
    {
        this.id = id;
        this.BundleID = bid;
        this.OldPriceBundleID = obid;
        this.OfferDuration = d;
        this.LocTitle = title;
        this.LocText = text;
        this.maleClothID = moid;
        this.femaleClothID = foid;
    }

    /// <summary>
    /// Any gender other than MALE gets the female cloth id.
    /// </summary>
    public string getClothID(Avatar.Gender gender)
    {
        return gender == Avatar.Gender.MALE ? maleClothID : femaleClothID;
    }
}

public class OfferService : IInitializable
{
    #region dependency injection

    [Inject(Id = "Root")] private GameObject root;
    [Inject] private PlayerData player;
    [Inject] private ApplicationStateService applicationStateService;
    [Inject] private TimeService timeService;

    #endregion

    public Dictionary<string, OfferData> Items;
    /// <summary>
    /// Starts as EMPTY and is only set by bindCurrentOffer.
    /// </summary>
    public ReactiveProperty<OfferData> CurrentOfferData = new ReactiveProperty<OfferData>(OfferData.EMPTY);
    public ReactiveProperty<bool> OfferOn;

    public const string STARTER_PACK_OFFER_BUNDLE = "starterPack";

    /// <summary>
    /// Candidate bundle ids per location; ids missing from Items or whose cloth is owned are
    /// dropped in getRandomOfferData.
    /// </summary>
    Dictionary<string, string[]> offerBundlesByLocation = new Dictionary<string, string[]>
    {
        {"Nightclub_1", new[] { STARTER_PACK_OFFER_BUNDLE, "funnyBundle" }},
        {"Gym_1", new[] { STARTER_PACK_OFFER_BUNDLE, "gymBundle" }},
        {"Nightclub_2", new[] { STARTER_PACK_OFFER_BUNDLE, "funnyBundle" }},
        {"Gym_2", new[] { STARTER_PACK_OFFER_BUNDLE, "gymBundle" }},
    }; 


    static Dictionary<string, OfferData> parseOfferData()
    {
        // The header row is skipped; a missing old-price column becomes an empty string, while
        // other missing columns go to the toError handler.
        var raw_lines = parser.parseResource("offers").Skip(1);

        var offers = (from line in raw_lines
                       select new OfferData(
                           id:       line.asString(0, TSVExtracting.toError<string>(line)),
                           bid:      line.asString(3, TSVExtracting.toError<string>(line)),
                           obid:     line.asString(4, _ => string.Empty),
                           moid:     line.asString(5, TSVExtracting.toError<string>(line)),
                           foid:     line.asString(6, TSVExtracting.toError<string>(line)),
                           d:        line.asFloat(7, TSVExtracting.toError<float>(line)),
                           title:    line.asString(8, TSVExtracting.toError<string>(line)),
                           text:     line.asString(9, TSVExtracting.toError<string>(line)))).ToList();

        // ToDictionary throws if two rows share an id.
        return offers.ToDictionary(t => t.id, t => t);
    }

    [Inject]
    void Init()
    {
        Items = parseOfferData();
        // DistinctUntilChanged makes OfferOn emit only when the timer crosses zero, e.g. 5 to 4
        // emits nothing but 1 to 0 emits false.
        OfferOn = player.OfferTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();
    }

    public void Initialize()
    {
        bindCurrentOffer();
        bindOfferTimer();
        bindAdjustForTimeAway();
        bindBundleTriggers();
    }

    void bindCurrentOffer()
    {
        OfferOn.Where(offerOn => !offerOn)
               .Subscribe(_ =>
               {
                   player.CurrentOfferID.Value = string.Empty;
                   CurrentOfferData.Value = OfferData.EMPTY;
               })
               .AddTo(root);
        // An unknown id, or an offer whose cloth is already owned, ends the offer by zeroing the
        // timer instead of showing it.
        player.CurrentOfferID.Where(offerID => !string.IsNullOrEmpty(offerID))
             .Subscribe(offerID =>
             {
                  OfferData offer;
                  if (Items.TryGetValue(offerID, out offer))
                  {
                      if (!player.OwnedItems.Contains(offer.getClothID(player.Avatar.gender)))
                      {
                          CurrentOfferData.Value = offer;
                      }
                      else
                      {
                          player.OfferTimer.Value = 0;
                      }
                  }
                  else
                  {                
                      player.OfferTimer.Value = 0;
                  }
             })
           .AddTo(root);
    }

    void bindOfferTimer()
    {
        // Counts down once per second only while the offer is on; Mathf.Max stops at zero, e.g.
        // 0.4 becomes 0.
        Observable.Interval(TimeSpan.FromSeconds(1))
                  .Where(_ => OfferOn.Value)
                  .Select(_ => Mathf.Max(0, player.OfferTimer.Value - 1))
                  .Subscribe(t => player.OfferTimer.Value = t)
                  .AddTo(root);
    }

    void bindAdjustForTimeAway()
    {
        // LastSaved of zero means there is no earlier save to measure time away from.
        if (player.LastSaved > 0)
        {
            adjustForTimeAway();
        }
        applicationStateService.StateTransition
                               .Where(t => t.IsResuming())
                               .Where(_ => player.LastSaved > 0)
                               .Subscribe(_ => { adjustForTimeAway(); })
                               .AddTo(root);
    }

    void bindBundleTriggers()
    {
        // The starter pack triggers only when the count is exactly 2, no offer runs and no offer
        // was bought since the last prestige; Take(1) limits this subscription to one trigger.
        player.LifeTimeBossesBeat
              .Where(ltbb => ltbb == 2 && !OfferOn.Value && player.LastOfferBoughtPrestiges.Value != player.PrestigesDone.Value)
              .Take(1)
              .Subscribe(_ => createOffer(getOfferData(STARTER_PACK_OFFER_BUNDLE)))
              .AddTo(root);

        
        player.Location
              .Where(_ => player.PrestigesDone.Value > 0 && !OfferOn.Value)
              .Subscribe(l => maybeCreateLocationOffer(l, player.PrestigesDone.Value))
              .AddTo(root);
    }

    void maybeCreateLocationOffer(string location, int prestigesDone)
    {
        if (player.LastOfferBoughtPrestiges.Value != player.PrestigesDone.Value)
        {
            // The first prestige always gets a location offer; later prestiges get one half the
            // time.
            if(prestigesDone == 1 || GameService.RandomDouble(0, 1) < .5)
            {
                createOffer(getRandomOfferData(location));
            }
        }
    }

    OfferData getRandomOfferData(string location)
    {
        if (!offerBundlesByLocation.ContainsKey(location)) return OfferData.EMPTY;
        var loc = offerBundlesByLocation[location]
                     .Select(getOfferData)
                     .Where(d => d != OfferData.EMPTY).ToArray();
        return loc.Length == 0 ? OfferData.EMPTY : loc[GameService.RandomNumber(0, loc.Length)];
    }

    OfferData getOfferData(string candidateID)
    {
        var o = OfferData.EMPTY;
        // Yields EMPTY when the id is unknown or its cloth for the avatar's gender is already
        // owned.
        if (Items.TryGetValue(candidateID, out o))
        {
            if (!player.OwnedItems.Contains(o.getClothID(player.Avatar.gender))) 
            {
                o = Items[candidateID];
            }
            else
            {
                o = OfferData.EMPTY;
            }
        }
        else
        {
            o = OfferData.EMPTY;
        }
        return o;
    }

    void createOffer(OfferData od)
    {
        if (od != OfferData.EMPTY)
        {
            player.OfferTimer.Value = od.OfferDuration;
            // SetValueAndForceNotify re-emits even when the same id is already stored, so the
            // current-offer lookup runs again.
            player.CurrentOfferID.SetValueAndForceNotify(od.id);
        }
    }

    void adjustForTimeAway()
    {
        // Tick difference converted to seconds; e.g. 90 seconds away turns 300 remaining into 210,
        // never below zero.
        var difference = (float) TimeSpan.FromTicks(timeService.NowTicks() - player.LastSaved).TotalSeconds;
        player.OfferTimer.Value = Mathf.Max(0, player.OfferTimer.Value - difference);
    }
}
