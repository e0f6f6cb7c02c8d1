// Stand-in for the Unity engine (UnityEngine): AudioClip (sample data) and AudioSource (playback clock only).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        // Interleaved samples, lengthSamples * channels values.
        private float[] data;

        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        // offsetSamples counts sample frames; what does not fit is left out.
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start > this.data.Length) return false;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (data == null || start < 0 || start > this.data.Length) return false;
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private float playedTime;
        private bool playing;

        [field: SerializeField]
        public AudioClip clip { get; set; }

        [field: SerializeField]
        public bool loop { get; set; }

        // Playing from Play (with a clip) until the clip's length has passed in frame time, unless looping.
        public bool isPlaying => playing;

        public void Play()
        {
            playing = clip != null;
            playedTime = 0;
        }

        public void Stop()
        {
            playing = false;
        }

        internal void Advance(float deltaTime)
        {
            if (!playing) return;
            playedTime += deltaTime;
            if (!loop && playedTime >= clip.length) playing = false;
        }
    }
}
