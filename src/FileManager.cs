/*
 * Decodes a sound file's bytes into an AudioClip. LoadASoundFromByte picks the decoder from the
 * leading bytes, WAV through NAudio's WaveFileReader and MP3 through NLayer's MpegFile, and passes
 * ToClip a read delegate over it. ToClip pulls interleaved float samples until the decoder is
 * exhausted and builds the clip, so a decoder exception is logged as a warning and null is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NLayer;
using UnityEngine;

public static class FileManager
{
    /// <summary>
    /// WAV ("RIFF") or MP3 (an ID3 tag or a frame sync first) bytes decoded into a clip; null for
    /// null, other or undecodable data.
    /// </summary>
    public static AudioClip LoadASoundFromByte(byte[] bytes)
    {
        // Fewer than four bytes cannot hold either header test below.
        if (bytes == null || bytes.Length < 4) return null;
        try
        {
            if (bytes[0] == 'R' && bytes[1] == 'I' && bytes[2] == 'F' && bytes[3] == 'F')
            {
                using (WaveFileReader reader = new WaveFileReader(new MemoryStream(bytes)))
                {
                    ISampleProvider samples = reader.ToSampleProvider();
                    return ToClip("wav", samples.WaveFormat.Channels, samples.WaveFormat.SampleRate, b => samples.Read(b));
                }
            }
            bool id3 = bytes[0] == 'I' && bytes[1] == 'D' && bytes[2] == '3';
            // A second byte with its top three bits set completes the MPEG frame sync: 0xFF 0xFB
            // passes, 0xFF 0x1B does not.
            if (id3 || (bytes[0] == 0xFF && (bytes[1] & 0xE0) == 0xE0))
            {
                using (MpegFile mp3 = new MpegFile(new MemoryStream(bytes)))
                {
                    return ToClip("mp3", mp3.Channels, mp3.SampleRate, b => mp3.ReadSamples(b, 0, b.Length));
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Sound not decoded: " + e.Message);
        }
        return null;
    }

    // Reads interleaved samples until the decoder gives no more.
    private static AudioClip ToClip(string name, int channels, int frequency, Func<float[], int> read)
    {
        List<float> data = new List<float>();
        // Each read fills up to 4096 samples per channel.
        float[] buffer = new float[4096 * channels];
        int n;
        while ((n = read(buffer)) > 0)
        {
            data.AddRange(new ArraySegment<float>(buffer, 0, n));
        }
        if (data.Count < channels) return null;
        // The length is in sample frames: 88200 floats in stereo make 44100 frames, one second at
        // 44100 Hz; under one full frame gives null above.
        AudioClip clip = AudioClip.Create(name, data.Count / channels, channels, frequency, false);
        clip.SetData(data.ToArray(), 0);
        return clip;
    }
}
