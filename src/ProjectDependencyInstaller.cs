/*
 * Registers project-wide Zenject bindings: services, parsers, save/load, audio and the player data
 * singleton. NonLazy bindings are created when the container is built rather than on first
 * injection.
 */
using UnityEngine;
using Zenject;

public class ProjectDependencyInstaller : AbstractDependencyInstaller
{
    public override void InstallBindings()
    {
        bindSingle<ConnectivityService>();

        // Exposes this installer's own GameObject under the id Root.
        Container.Bind<GameObject>().WithId("Root").FromInstance(this.gameObject);

        bindEncryptor();

        Container.BindInterfacesAndSelfTo<ExternalTimeService>().AsSingle().NonLazy();
        bindSingle<StringCache>();

        bindSingle<ConfigLoader>();
        Container.Bind<GameSettings>().To<GameSettings>().FromFactory<GameSettingsFactory>().AsSingle();
        bindSingle<IGameParser, GameParser>();

        Container.Bind<LocalizationService>().To<GenderedLocalizationService>().AsSingle().NonLazy();

        bindSingle<PlayFabClient>();
        Container.Bind<PlayFabSaveLoad>().AsSingle().NonLazy();
        Container.Bind<SaveLoad>().To<PlayFabSaveLoad>().AsSingle().NonLazy();

        bindSingle<UpgradeParser>();
        bindSingle<MilestoneParser>();
        bindSingle<StateLoader>();
        bindSingle<Economies>();

        bindSingle<PlayerDataLoader>();

        bindAudio();

        // PlayerData is made once, through PlayerDataFactory asking PlayerDataLoader. Requests for
        // BaseData resolve to that same instance rather than creating a second one.
        Container.Bind<PlayerData>().To<PlayerData>().FromFactory<PlayerDataFactory>().AsSingle();
        Container.Bind<BaseData>().To<PlayerData>().FromResolve();

        bindSingle<AccountLinkService>();
    }
}
