/*
 * Plays a one-shot clip either at once or scheduled on the audio DSP clock so that it lands on the
 * passed track's next half-beat or bar point. Start builds the child AudioSource from the
 * MusicObject settings, so Play works only after Start has run. Play reads the sync lists and the
 * nextSyncPoint that the MusicTrack keeps current.
 */
using UnityEngine;

[System.Serializable]
public class MusicStinger : MonoBehaviour
{
    public MusicObject stinger;
    public enum SYNCTYPE {OnBeat, OnBar};
    public SYNCTYPE syncType = SYNCTYPE.OnBar;

    private void Init()
    {
        stinger.gameObject = new GameObject();
        stinger.gameObject.name = stinger.name;
        stinger.gameObject.AddComponent<AudioSource>();
        stinger.gameObject.transform.parent = this.transform;
        stinger.audioSource = stinger.gameObject.GetComponent<AudioSource>();
        stinger.audioSource.clip = stinger.audioClip;
        stinger.audioSource.outputAudioMixerGroup = stinger.audioMixerGroup;
        stinger.audioSource.playOnAwake = false;
        stinger.audioSource.reverbZoneMix = stinger.reverbZoneMix;
        stinger.audioSource.panStereo = stinger.panStereo;
    }

    void Start()
    {
        Init();
    }

    public void Play(MusicTrack currentTrack)
    {
        if(currentTrack != null)
        {
            if(this.syncType == SYNCTYPE.OnBeat)
            {
                // The points ascend, so the first one past layer 0's playback time is the nearest
                // upcoming half-beat; if none lies ahead, nothing plays.
                foreach(double beat in currentTrack.beatSyncPoints)
                {
                    if(beat > currentTrack.trackLayers[0].audioSource.time)
                    {
                        double delay = beat - currentTrack.trackLayers[0].audioSource.time;

                        stinger.audioSource.PlayScheduled(AudioSettings.dspTime + delay);
                        return;
                    }
                }
            }
            else
            {
                // nextSyncPoint minus the current position is the wait in seconds, added to
                // dspTime to get an absolute start.
                double delay = currentTrack.nextSyncPoint - currentTrack.trackLayers[0].audioSource.time;
                stinger.audioSource.PlayScheduled(AudioSettings.dspTime + delay);
            }
        }
        else
        {
            stinger.audioSource.Play();
        }
    }
}
