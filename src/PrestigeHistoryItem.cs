/*
 * Row view for one prestige history entry. SetupItem writes the episode, location, likes and
 * follower texts, with a plus sign before the follower count, and moves the given icon under
 * LocationItemNode.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrestigeHistoryItem : MonoBehaviour {

    [SerializeField] Text Episode;
    [SerializeField] Text LocationName;
    [SerializeField] Text PrestigeLikes;
    [SerializeField] Text GainedFollowers;
    [SerializeField] Transform LocationItemNode;

    public void SetupItem(string episode, string location, Transform locationIcon, string prestigeLikes, string gainedFollowers)
    {
        Episode.text = episode;
        LocationName.text = location;
        locationIcon.SetParent(LocationItemNode, false);
        PrestigeLikes.text = prestigeLikes;
        GainedFollowers.text = "+" + gainedFollowers;
    }
}
