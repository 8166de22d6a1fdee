using UnityEngine;
using Zenject;

public abstract class AbstractDependencyInstaller : MonoInstaller {
    public DefaultAudioLoader Loader;

    /// <summary>
    /// One instance, bound under S and all its interfaces, created when the container is built
    /// rather than on first use.
    /// </summary>
    protected void bindSingle<S>()
    where S : class {
        Container.BindInterfacesAndSelfTo<S>()
            .AsSingle()
            .NonLazy();
    }

    /// <summary>
    /// One instance of S, bound under I, created when the container is built.
    /// </summary>
    protected void bindSingle<I, S>()
    where S : class, I {
        Container.Bind<I>().To<S>()
            .AsSingle()
            .NonLazy();
    }

    protected void bindAudio() {
        // Every AudioLoader request gets the inspector-assigned Loader.
        Container.Bind<AudioLoader>().FromInstance(this.Loader);
        this.bindSingle<AudioService>();
    }
    protected void bindEncryptor() {
        this.bindSingle<EncryptorImpl>();
    }
}
