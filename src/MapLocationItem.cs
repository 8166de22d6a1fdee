/*
 * Holds one map location's display data plus two reactive values: Unlocked, derived from the
 * player's follower count against the requirement, and Story, the NPC sequence assigned to it,
 * EMPTY by default.
 */
using UnityEngine;
using UniRx;


public class MapLocationItem
{
    /// <summary>
    /// Built with the parameterless constructor, so its Unlocked is null and its strings are null.
    /// </summary>
    public static MapLocationItem EMPTY = new MapLocationItem();
    public string LocationID { get; private set; }
    public string LocalizedName { get; private set; }
    public string LocalizedDesc { get; private set; }
    public string TierImgName { get; private set; }
    public long FollowersRequirement { get; private set; }

    public ReactiveProperty<bool> Unlocked;
    public ReactiveProperty<NPCStorySequence> Story = new ReactiveProperty<NPCStorySequence>(NPCStorySequence.EMPTY);
    private PlayerData player;

    public MapLocationItem()
    {
    }

    public MapLocationItem(
         PlayerData pd,
         string lId,
         long req,
         string lName,
         string lDesc,
         string tierImg)
    {
        player = pd;
        LocationID = lId;
        LocalizedName = lName;
        LocalizedDesc = lDesc;
        TierImgName = tierImg;
        FollowersRequirement = req;

        // With a requirement of 500, 499 followers give false and 500 give true, and
        // DistinctUntilChanged drops the repeats as the count keeps rising.
        Unlocked = pd.Followers
            .Select(f => f >= req)
            .DistinctUntilChanged()
            .ToReactiveProperty();
    }
}
