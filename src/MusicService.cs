/*
 * Queues AudioController events from player settings and menu changes. It plays location entry
 * music and ambience while music or sounds are on, boss fight ambience, location ambience after a
 * boss fight, and prestige music. Every subscription is tied to the lifetime of the injected root
 * object.
 */
using UniRx;
using Zenject;
using UnityEngine;

public class MusicService : IInitializable
{
    [Inject]
    private PlayerData player;


    [Inject]
    private LevelRunner levelRunner;

    [Inject]
    private UIState uiState;

    [Inject(Id = "Root")]
    public GameObject root;

    public void Initialize()
    {
        // Turning music off emits nothing, so no stop event is queued; turning it on again or
        // changing location while it is on replays the entry event.
        player.MusicOn
              .Where(mo => mo)
              .CombineLatest(player.Location, (_, l) => l)
              .Where(_ => player.MusicOn.Value)
              .DelayFrame(1)
              .Subscribe(TriggerLocationMusic)
              .AddTo(root);

        // CombineLatest keeps the last true value from the first Where. The second Where is what
        // blocks location changes while sounds are off. DelayFrame(1) defers each event by one
        // frame.
        player.SoundsOn
              .Where(so => so)
              .CombineLatest(player.Location, (_, l) => l)
              .Where(_ => player.SoundsOn.Value)
              .DelayFrame(1)
              .Subscribe(TriggerLocationAmbience)
              .AddTo(root);


        // Each time MenuOpen emits BossActive, the boss fight ambience is queued.
        uiState.MenuOpen.Where(m => m == Menu.BossActive)
            .Subscribe(_ =>
            {
                AudioController.Instance.QueueEvent(new AudioEvent("BossfightAmbient", AUDIOEVENTACTION.Play, null));
            })
        .AddTo(root);

        // Pairwise emits from the second menu value on. Leaving BossActive for any menu queues the
        // current location's ambience again.
        uiState.MenuOpen.Pairwise()
            .Where(m => m.Previous == Menu.BossActive)
            .Subscribe(_ =>
            {
                AudioController.Instance.QueueEvent(new AudioEvent(player.Location.Value + "_Ambient", AUDIOEVENTACTION.Play, null));
            })
        .AddTo(root);
        // The prestige entry passes the fixed name Prestige, so Prestige_Enter is queued.
        uiState.MenuOpen.Where(m => m == Menu.PrestigeEntry && player.MusicOn.Value)
            .Subscribe(_ => TriggerLocationMusic("Prestige"))
            .AddTo(root);
    }

    private void TriggerLocationMusic(string location)
    {
        // Event names are the location plus a suffix: _Enter for music and _Ambient for ambience.
        AudioController.Instance.QueueEvent(new AudioEvent(
            location + "_Enter",
            AUDIOEVENTACTION.Play,
            null));
    }

    private void TriggerLocationAmbience(string location)
    {
        AudioController.Instance.QueueEvent(new AudioEvent(
            location + "_Ambient",
            AUDIOEVENTACTION.Play,
            null));
    }
}
