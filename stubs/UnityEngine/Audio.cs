// Stand-in for Unity's AudioSource, AudioSettings and UnityEngine.Audio.AudioMixerGroup: nothing is
// heard, but a source keeps its settings and plays on the DSP clock (the simulated clock's unscaled
// time), so isPlaying and time read back what was scheduled.
using System;

namespace UnityEngine
{
    public sealed class AudioSettings
    {
        /// <summary>Seconds on the audio clock: the simulated clock's unscaled time.</summary>
        public static double dspTime => Time.unscaledTime;
    }

    public sealed class AudioSource : Behaviour
    {
        double startDsp = double.NaN;
        double endDsp = double.PositiveInfinity;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; } = 1f;

        /// <summary>Seconds played since the scheduled start (0 when not playing); a clip of unknown
        /// length (a blank clip) plays on until its scheduled end.</summary>
        public float time
        {
            get
            {
                if (!isPlaying) return 0f;
                double played = AudioSettings.dspTime - startDsp;
                float length = clip.length;
                return (float)(loop && length > 0 ? played % length : played);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (clip == null || double.IsNaN(startDsp)) return false;
                double now = AudioSettings.dspTime;
                if (now < startDsp || now >= endDsp) return false;
                return loop || clip.length <= 0 || now < startDsp + clip.length;
            }
        }

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            startDsp = time;
            endDsp = double.PositiveInfinity;
        }

        /// <summary>Moves the start of a scheduled play; no effect on a source not scheduled.</summary>
        public void SetScheduledStartTime(double time)
        {
            if (!double.IsNaN(startDsp)) startDsp = time;
        }

        public void SetScheduledEndTime(double time) => endDsp = time;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
