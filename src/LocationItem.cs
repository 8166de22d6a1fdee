/*
 * Drives one map location button once SetupItem has been called, wiring reactive subscriptions
 * that are all disposed with this component through AddTo. A click publishes the item as the map's
 * selected location. The player's location and the item's Unlocked flag drive the badges and the
 * Spine building animation, and the story list picks which NPC agent, if any, is drawn here,
 * rendered asynchronously and kept black while the location is locked.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using UniRx.Triggers;
using System;
using System.Linq;
using Spine.Unity;

public class LocationItem : MonoBehaviour
{
    [SerializeField] private Button Button;
    [SerializeField] private GameObject YouAreHereBadge;
    [SerializeField] private GameObject AgentNode;
    [SerializeField] private GameObject AgentImg;
    [SerializeField] private GameObject LockedBadgeBG;
    [SerializeField] private GameObject UnlockedBadgeBG;
    [SerializeField] private SkeletonAnimation skeletonAnimation;
    [SerializeField] private Text followersRequirement;
    private MapLocationItem itm;
    private PlayerData player;
    private MapService map;
    private StoryService story;
    private AvatarRenderService agentRenderService;
    private FametubeService fametubeService;
    /// <summary>
    /// Material copy created by this component for the agent portrait; it is destroyed when
    /// replaced, so each item owns at most one.
    /// </summary>
    private Material agentMaterial;

    public void SetupItem(MapService ms, StoryService ss, AvatarRenderService ars,
                           FametubeService fts, FollowersLeaderboardService leaderboardService, PlayerData pd,
                           string locID, long req, string localizedName, string lDesc) 
    {
        map = ms;
        story = ss;
        agentRenderService = ars;
        fametubeService = fts;
        player = pd;

        var tierImgName = string.Empty;
        // No unlock entry leaves tierImgName empty and followersRequirement untouched; a TierReq
        // of 3 gives "FameTier_3".
        var unlockData = map.LocationUnlocks.Where(ud => ud.Location == locID).FirstOrDefault();
        if (unlockData != null)
        {
            var tierIndex = unlockData.TierReq;
            tierImgName = "FameTier_" + tierIndex.ToString();

            if (followersRequirement != null)
            {
                var lboardTier = leaderboardService.LeaderboardTiers.Where(lt => lt.Id == unlockData.TierReq).FirstOrDefault();
                
                if (lboardTier != null)
                {
                    // Shows the follower limit of the leaderboard tier whose Id matches the
                    // unlock's TierReq.
                    followersRequirement.text = Big.BigString.ToString(lboardTier.Limit, 2);
                }
            }
        }


        itm = new MapLocationItem(pd, locID, req, localizedName, lDesc, tierImgName);

        // Forcing the notify makes a second click on the already selected location still reach
        // subscribers.
        Button.OnClickAsObservable()
                    .Subscribe(_ => map.SelectedLocation.SetValueAndForceNotify(itm))
                    .AddTo(this);

        // You are here mark
        player.Location.Select(pl => pl == itm.LocationID).SubscribeToActive(YouAreHereBadge).AddTo(this);

        // Re-picks this location's story when the story list or the player's location changes, and
        // also when prestige turns on (Skip(1) drops the value present at subscribe time). With no
        // matching story, EMPTY is used, and StartWith keeps the agent hidden until the first
        // result.
        story.CurrentAvailableStories
            .CombineLatest(player.Location, (curr, _) => curr)
            .Merge(fametubeService
                .PrestigeOnGoing
                .Skip(1)
                .Where(psOn => psOn )
                .Select(_ => story.CurrentAvailableStories.Value))
                .Select(npcsss => npcsss.Where(npcss => npcss.Location == itm.LocationID)
                                        .FirstOr(() => NPCStorySequence.EMPTY))
                .StartWith(NPCStorySequence.EMPTY)
                .Subscribe(npcStory => setupMapAgent(npcStory))
                .AddTo(this);



        // Undoes the black silhouette set in setupMapAgent once the location unlocks while a story
        // is assigned.
        itm.Unlocked
            .Where(u => u && itm.Story.Value != NPCStorySequence.EMPTY)
            .Subscribe(_ => {
                var img = AgentImg.GetComponent<Image>();
                img.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            })
            .AddTo(this);
        

        // Animation binding waits for the skeleton's GameObject to be enabled and runs only on the
        // first enable.
        skeletonAnimation.gameObject.OnEnableAsObservable().Take(1).Subscribe(_ => {
            bindBuildingAnimations();
        }).AddTo(this);

        itm.Unlocked.SubscribeToActive(UnlockedBadgeBG).AddTo(this);
        itm.Unlocked.Select(u => !u).SubscribeToActive(LockedBadgeBG).AddTo(this);
    }

    /// <summary>
    /// Member names become the suffix of the Spine animation name.
    /// </summary>
    private enum animationState
    {
        Available,
        Locked,
        Active
    }

    private void bindBuildingAnimations()
    {
        // DistinctUntilChanged restarts the looping animation only when the name actually changes.
        player.Location.CombineLatest(itm.Unlocked, (l, u) => getAnimation(l == itm.LocationID, u))
                       .DistinctUntilChanged()
                       .Subscribe(a => 
                       {
                           try
                           {
                                skeletonAnimation.state.SetAnimation(0, a, true);
                           }
                           catch (Exception e)
                           {
                               // An error from SetAnimation is only logged, not thrown.
                               Debug.LogError(e.Message);
                           }
                       }).AddTo(this);
    }

    /// <summary>
    /// Being at the location wins over unlock state: for ID "Park", unlocked but elsewhere gives
    /// "Park_Available".
    /// </summary>
    private string getAnimation(bool atLocation, bool unlocked)
    {
        if (atLocation)
        {
            return itm.LocationID + "_" + animationState.Active.ToString();
        }

        if (unlocked)
        {
            return itm.LocationID + "_" + animationState.Available.ToString();
        }

        return itm.LocationID + "_" + animationState.Locked.ToString();
    }

    private void setupMapAgent(NPCStorySequence npcss)
    {
        // The agent shows only with a real story and only while the player is elsewhere or
        // prestige is ongoing.
        var show = npcss != NPCStorySequence.EMPTY && (player.Location.Value != itm.LocationID || fametubeService.PrestigeOnGoing.Value);
        AgentNode.SetActive(show);
        
        if (show)
        {
            // With no agent state for the story's NPC, nothing is rendered and itm.Story keeps its
            // earlier value.
            var st = player.AgentStates.Where(ags => ags.Agent.id == npcss.Npc).FirstOrDefault();
            
            if (st != null)
            {
                agentRenderService.GetTextureForNPCAgentAsync(st.Agent.id, null, (tex) => 
                {
                    var img = AgentImg.GetComponent<Image>();
                    var material = new Material(img.material);
                    
                    material.SetTexture("_MainTex", tex);
                    if (agentMaterial != null)
                    {
                        Destroy(agentMaterial);
                    }
                    img.material = agentMaterial = material;

                    if (!itm.Unlocked.Value)
                    {
                        img.color = new Color(0f, 0f, 0f, 1.0f);
                    }
                });

                // Set right away, before the texture callback may arrive.
                itm.Story.Value = npcss;
            }
        }
        else
        {
            itm.Story.Value = NPCStorySequence.EMPTY;
        }
    }
}
