/*
 * Plays layered clips in lockstep and tracks musical timing so that other tracks and stingers can
 * start or stop on bar boundaries. Start creates a child AudioSource per layer and precomputes bar
 * and half-beat positions. Update follows layer 0's time, keeps nextSyncPoint on the coming bar,
 * and registers or clears this track as the MusicController's current one. Play and Stop schedule
 * on the DSP clock and fade each layer in a coroutine.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.Collections;

[System.Serializable]
public class MusicTrack : MonoBehaviour
{
    public bool loop = true;
    public float bpm;
    public int bars;
    public MusicObject[] trackLayers;

    [HideInInspector]
    public float beatInterval;

    [HideInInspector]
    public float barLength;

    [HideInInspector]
    public List<double> barSyncPoints;

    [HideInInspector]
    public List<double> beatSyncPoints;

    [HideInInspector]
    public double nextSyncPoint;

    [HideInInspector]
    public double currentTime;

    private MusicController musicController;

    private void Init()
    {
        musicController = GetComponentInParent<MusicController>();

        foreach(MusicObject musicObject in trackLayers)
        {
            musicObject.gameObject = new GameObject();
            musicObject.gameObject.name = musicObject.name;
            musicObject.gameObject.AddComponent<AudioSource>();
            musicObject.gameObject.transform.parent = this.transform;
            musicObject.audioSource = musicObject.gameObject.GetComponent<AudioSource>();
            musicObject.audioSource.clip = musicObject.audioClip;
            musicObject.audioSource.outputAudioMixerGroup = musicObject.audioMixerGroup;
            musicObject.audioSource.playOnAwake = false;
            musicObject.audioSource.reverbZoneMix = musicObject.reverbZoneMix;
            musicObject.audioSource.panStereo = musicObject.panStereo;
            musicObject.audioSource.loop = this.loop;
        }

        // Example: bpm 120 gives beatInterval 0.5 s and barLength 2 s; with bars 4 the bar points
        // are 0, 2, 4, 6, 8 and the half-beat points run 0 to 8 in 0.25 s steps, 33 entries.
        beatInterval = 60f/bpm;
        barLength = beatInterval* 4;

        // Eight half-beats per four-beat bar; the loops use <= so both lists include the end
        // position.
        int totalBeats = bars * 8;

        float halfBeatInterval = beatInterval / 2;

        for(int i = 0; i <= bars; i++)
        {
            barSyncPoints.Add(barLength * i);
        }

        for(int i = 0; i <= totalBeats; i++)
        {
            beatSyncPoints.Add(halfBeatInterval * i);
        }
    }

    void Start()
    {
        Init();
    }

    void Update()
    {
        // Layer 0 is the timing reference for every layer; time > 0 skips frames where the source
        // plays but has not advanced yet.
        if(trackLayers[0].audioSource.isPlaying && trackLayers[0].audioSource.time > 0)
        {
            musicController.currentMusicTrack = this;

            currentTime = trackLayers[0].audioSource.time;

            // Takes the first bar point at or after the current position, so a position exactly on
            // a bar gives zero delay; past the last point the old value stays.
            for(int i = 0; i <= barSyncPoints.Count - 1; i++)
            {
                if(currentTime <= barSyncPoints[i])
                {
                    nextSyncPoint = barSyncPoints[i];
                    break;
                }
            }
        }
        else
        {
            if(!trackLayers[0].audioSource.isPlaying && musicController.currentMusicTrack == this)
            {
                musicController.currentMusicTrack = null;
            }
        }
    }

    public void Play(MusicTrack currentTrack, int transitionTime)
    {
        if(currentTrack != null)
        {
            // The other track's next bar minus its position is the wait; the layers start then and
            // their fade-in, lasting transitionTime bars of this track, begins after the same
            // wait.
            double delay = (currentTrack.nextSyncPoint - currentTrack.trackLayers[0].audioSource.time);

            float fadeTime = transitionTime * this.barLength;

            foreach(MusicObject musicObject in trackLayers)
            {
                musicObject.audioSource.PlayScheduled(AudioSettings.dspTime + delay);

                StartCoroutine(Fade(musicObject, fadeTime, (float)delay, true));
            }
        }
        else
        {
            foreach(MusicObject musicObject in trackLayers)
            {
                musicObject.audioSource.Play();
            }
        }
    }

    public void Stop(int transitionTime)
    {
        // Sound ends one fade length after the next bar, matching the fade-out that begins at that
        // bar.
        double delay = (nextSyncPoint - trackLayers[0].audioSource.time);

        float fadeTime = transitionTime * this.barLength;

        foreach(MusicObject musicObject in trackLayers)
        {
            musicObject.audioSource.SetScheduledEndTime(AudioSettings.dspTime + delay + fadeTime);

            StartCoroutine(Fade(musicObject, fadeTime, (float)delay, false));
        }
    }

    private IEnumerator Fade(MusicObject musicObject, float duration, float waitTime, bool fadeIn)
    {
        yield return new WaitForSeconds(waitTime);

        float startVolume = 0;
        float targetVolume = 1;

        if(fadeIn)
        {
            musicObject.audioSource.volume = 0;
        }
        else
        {
            musicObject.audioSource.volume = 1;
            startVolume = 1;
            targetVolume = 0;
        }

        // With zero duration this is infinity, so the loop runs once and the volume jumps to the
        // target.
        float inverseDuration = 1 / duration;

        float lerpFactor = 0f;
        while (lerpFactor <= 1.0f)
        {
            musicObject.audioSource.volume = Mathf.Lerp(startVolume, targetVolume, lerpFactor);
            lerpFactor += Time.deltaTime * inverseDuration;
            yield return null;
        }

        // The last lerp step can stop short of the target, so the exact end volume is set here.
        if(fadeIn)
        {
            musicObject.audioSource.volume = 1;
        }
        else
        {
            musicObject.audioSource.volume = 0;
        }
    }

    public void Stop(double endTime)
    {
        foreach(MusicObject musicObject in trackLayers)
        {
            // endTime is an offset from now, while UpdateScheduledStartTime takes an absolute DSP
            // time.
            musicObject.audioSource.SetScheduledEndTime(AudioSettings.dspTime + endTime);
        }
    }

    public void UpdateScheduledStartTime(double startTime)
    {
        foreach(MusicObject musicObject in trackLayers)
        {
            musicObject.audioSource.SetScheduledStartTime(startTime);
        }
    }
}
