using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Linq;
using Big;
using Zenject;

/// <summary>
///  Binds to the Assistant Banner above the Profile Button,
///  handles updating it to current Goal and rendering the avatar that cooresponds to the goal,
///  NOTE: avatars are pre-generated on avatar server and start to render on Next Goal Eligibility
/// </summary>
public class GoalBannerItem : MonoBehaviour
{
    [SerializeField] private bool staticTutorialBanner;
    [SerializeField] private GameObject FemaleItemAvatarPrefab;    // Visual of the avatar being creating
    [SerializeField] private GameObject MaleItemAvatarPrefab;    // Visual of the avatar being creating
    [SerializeField] private Text AvatarName;               // Avatar Name
    [SerializeField] private GameObject LoadingOverlay;  // Text Indicating avatar building
    [SerializeField] private Text BannerText;               // The Text of the Banner
    [SerializeField] private RenderToTexture renderToTexture;   // Render
    [SerializeField] private Image avatarImage;                 // image to render avatar to
    
    [Inject] private SocialPlatformService socialPlatformService;
    [Inject] private PlayerGoals goals;
    [Inject] private PlayerData player;
    [Inject] private LocalizationService loc;
    [Inject] private AvatarRenderService avatarRenderService;

    [Inject]
    void Init()
    {
        // When set, none of the goal streams are bound; the banner only shows the superstar
        // avatar, and only while the tutorial step is below 22.
        if (!staticTutorialBanner)
        {
            // Hide without a goal, show once enough goals are completed
            goals.CurrentBannerGoalItem
                .Select(banner => banner != null)
                .Where(show => !show || player.PlayerGoalsCompleted.Value >= 3)
                .SubscribeToActive(gameObject)
                .AddTo(this);

            // Update the banner text
            goals.CurrentBannerGoalItem
                .Where(itm => itm != null)
                .Select(itm =>  gievDescLocText(itm))
                .SubscribeToText(BannerText)
                .AddTo(this);

            // start to listen for avatar server creation
            bindAvatarCreation();
        }
        else if (player.TutorialStep.Value < TutorialService.end)
        {
            setupAvatarController(socialPlatformService.GetSuperstarAvatar());
        }
    }

    // When Goal is created grab our RX reference to the avatar which will update over time
    private void bindAvatarCreation()
    {

        // Take(1) uses only the first avatar value of each goal; SelectMany keeps earlier goals'
        // inner streams, but each ends after one value.
        goals.CurrentBannerGoalItem
            .Where(banner => banner != null)
            .SelectMany(banner => banner.Avatar.Take(1))
            .Subscribe(av => {
                // ask avatar manager to texture the mesh and fetch the name (if available to us)
                setupAvatarController(av);
            })
            .AddTo(this);
    }

    // Setup Visual Representation of the Model and Mesh for the Avatar that we should be working on.
    private void setupAvatarController(Avatar avatar)
    {
        // ask avatar manager to texture the mesh and fetch the name (if available to us)
        avatarRenderService.GetTextureForAvatarAsync(avatar, null, (tex) =>
        {
            // The material is copied before the texture is set, so the shared material asset and
            // other images that use it keep their texture.
            Material newMat = new Material(avatarImage.material);
            newMat.SetTexture("_MainTex", tex);
            avatarImage.material = newMat;
            // The name and overlay change only in the callback, so the loading overlay stays up
            // until a texture arrives.
            AvatarName.text = avatar.DisplayName.Value;
            AvatarName.gameObject.SetActive(true);
            LoadingOverlay.SetActive(false);
        });
    }

    //NOTE: currently only really localizing this because it displays for tutorial, player built goals are still english
    private string gievDescLocText(PlayerGoalItem item)
    {
        // Errors of the SystemException kind are logged and the banner text falls back to an empty
        // string.
        try
        {
            switch (item.Data.Goal.Type)
            {
                case PlayerGoalType.muscle:
                    // The target amount goes into the localized text as a BigString with 2
                    // decimals.
                    return loc.Text(item.Data.DescLocKey, BigString.ToString(item.State.TargetAmount, 2));
                case PlayerGoalType.invest:
                    // First throws when no agent matches, and that exception is caught below, so
                    // the null check never sees null from here.
                    var agentState = player.AgentStates.First(ags => ags.Agent.id == item.State.AgentName);
                    if (agentState != null)
                    {
                        return loc.Text(item.Data.DescLocKey, loc.Text("Agents." + item.State.AgentName), BigString.ToString(item.State.TargetAmount, 2));
                    }

                    // Reached only if the agent state is null; the method then returns an empty
                    // string.
                    break;
                case PlayerGoalType.profitFromAgents:
                    return loc.Text(item.Data.DescLocKey,  BigString.ToString(item.State.TargetAmount, 2));
                default:
                    return loc.Text(item.Data.DescLocKey, BigString.ToString(item.State.TargetAmount, 2));
            }
        }
        catch (System.SystemException e)
        {
            // catch for api errors during goals building while player is in goals tutorial
            Debuggable.debug(this, "Localization error with player goal " + item.Data.id + " - " + e.Message);
        }
        return string.Empty;
    }
}
