/*
 * Registers PlayerDataInitializer as a single binding in the container.
 */
using Zenject;

public class InitializeDependencyInstaller : AbstractDependencyInstaller
{
    public override void InstallBindings()
    {
        bindSingle<PlayerDataInitializer>();
    }
}
