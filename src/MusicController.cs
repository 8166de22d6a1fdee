/*
 * Listens for events named after its configured music transitions and stingers, and reacts by
 * fading tracks or playing stingers against currentMusicTrack. OnEnable registers this component
 * with the AudioController under every transition and stinger name, and OnDisable unregisters the
 * same names, so the arrays should not change while the component is enabled. HandleEvent matches
 * the incoming name against both arrays.
 */
using UnityEngine;

public class MusicController : MonoBehaviour, IEventListener
{
    public MusicTransition[] musicTransitions;
    public MusicStinger[] musicStingers;

    public MusicTrack currentMusicTrack;

    void OnEnable()
    {
        foreach (MusicTransition musicTransition in musicTransitions)
        {
            AudioController.Instance.RegisterListener(this, musicTransition.name);
        }

        foreach (MusicStinger musicStinger in musicStingers)
        {
            AudioController.Instance.RegisterListener(this, musicStinger.name);
        }
    }

    void OnDisable()
    {
        foreach (MusicTransition musicTransition in musicTransitions)
        {
            AudioController.Instance.UnregisterListener(this, musicTransition.name);
        }

        foreach (MusicStinger musicStinger in musicStingers)
        {
            AudioController.Instance.UnregisterListener(this, musicStinger.name);
        }
    }

    bool IEventListener.HandleEvent(IEvent evt)
    {
        string _name = evt.GetName();

        // Every entry whose name matches runs, so duplicate names fire more than once.
        foreach (MusicTransition musicTransition in musicTransitions)
        {
            if(musicTransition.name == _name)
            {
                // Unity's object test skips an unset or destroyed track, so a transition may only
                // stop, only start, or do both.
                if (musicTransition.transitionFrom)
                {
                    musicTransition.transitionFrom.Stop(musicTransition.transitionFadeTime);
                }

                if (musicTransition.transitionTo)
                {
                    musicTransition.transitionTo.Play(currentMusicTrack, musicTransition.transitionFadeTime);
                }
            }
        }

        foreach (MusicStinger musicStinger in musicStingers)
        {
            if (musicStinger.name == _name)
            {
                musicStinger.Play(currentMusicTrack);
            }
        }

        // Returns true for any event, matched or not.
        return true;
    }
}
