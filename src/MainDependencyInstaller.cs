/*
 * Registers the main scene's services in the Zenject container. GameInstantiator is bound directly
 * with AsSingle, AvatarAssetManager is taken from a new instance of a prefab, and every other
 * service goes through bindSingle from the base installer, grouped roughly by area: runners,
 * social and leaderboard, ad providers, then game and UI services.
 */
using UnityEngine;
using Zenject;
using UniRx;

// NOTE that a lot of the bindings explicitly specify whether they are singletons or not regardless
// of whether it defaults to singleton - this is for clarity and avoiding bugs if that default ever changes
public class MainDependencyInstaller : AbstractDependencyInstaller
{
    /// <summary>
    /// Prefab the container instantiates to supply AvatarAssetManager, so it must carry that
    /// component and be assigned on this installer.
    /// </summary>
    public GameObject avatarAssetManagerPrefab;

    public override void InstallBindings()
    {
        // One shared GameInstantiator instance serves every injection.
        Container.Bind<GameInstantiator>()
            .AsSingle();

        bindSingle<DeeplinkWatcher>();
        bindSingle<PlayerUpgrades>();
        bindSingle<SessionService>();
        bindSingle<GameService>();
        bindSingle<FriendViewerService>();
        bindSingle<TappingService>();
        bindSingle<MainSaver>();
        bindSingle<IAPService>();
        bindSingle<ReviewAppService>();
        bindSingle<GlobalAnalyticsParameters>();
        bindSingle<AnalyticsService>();
        bindSingle<GameAnalytics>();
        
        bindSingle<CatAdRunner>();
        bindSingle<SkillRunner>();
        bindSingle<CoStarRunner>();
        bindSingle<NotEnoughGemsRunner>();
        bindSingle<LevelRunner>();
        bindSingle<BossRunner>();
        bindSingle<TutorialService>();

        // AsSingle means only one prefab instance is created, and its AvatarAssetManager component
        // is shared by all consumers.
        Container.Bind<AvatarAssetManager>()
            .FromComponentInNewPrefab(avatarAssetManagerPrefab)
            .AsSingle();

        bindSingle<SocialPlatformService>();
        bindSingle<FollowersLeaderboardService>();
        bindSingle<ApplicationStateService>();

        // The ad network providers are registered next to AdService.
        bindSingle<UnityAdProvider>();
        bindSingle<AdColonyProvider>();
        bindSingle<AppLovinProvider>();
        bindSingle<ChartboostDirectProvider>();
        bindSingle<ChartboostXPromoProvider>();
        bindSingle<ChartboostProvider>();
        bindSingle<VungleAdProvider>();
        bindSingle<FacebookProvider>();
        bindSingle<AdService>();

        bindSingle<FrequencyCaps>();
        bindSingle<NotificationService>();
        bindSingle<AchievementService>();
        bindSingle<FacebookAPIService>();
        bindSingle<FacebookService>();
        bindSingle<UIState>();
        bindSingle<RewardService>();
        bindSingle<FametubeService>();
        bindSingle<TouchDetector>();

        bindSingle<MusicService>();
        bindSingle<MapService>();
        bindSingle<PlayerGoals>();
        bindSingle<ClothStarsService>();
        bindSingle<FrameRateService>();
        bindSingle<StoryService>();
        bindSingle<AvatarRenderService>();
        bindSingle<OfferService>();
        bindSingle<XPromoService>();
        bindSingle<AppsFlyerRunner>();
    }
}
