// Stand-in for the sound companion plugin: its file loader, which decodes an Ogg Vorbis file into a
// clip with NVorbis.
using System.IO;
using System.Threading.Tasks;
using BepInEx;
using NVorbis;
using UnityEngine;

namespace loaforcsSoundAPI
{
    [BepInPlugin("me.loaforc.soundapi", "SoundAPI", "1.0.0")]
    public class SoundAPI : BaseUnityPlugin
    {
        /// <summary>Decodes the whole file beside the frames; a missing or broken file faults the task.</summary>
        public static Task<AudioClip> LoadAudioFileAsync(string path) => Task.Run(() =>
        {
            using (var reader = new VorbisReader(path))
            {
                float[] samples = new float[reader.TotalSamples * reader.Channels];
                int frames = reader.ReadSamples(samples, 0, samples.Length) / reader.Channels;
                return AudioClip.Create(Path.GetFileNameWithoutExtension(path), frames, reader.Channels, reader.SampleRate, false);
            }
        });
    }
}
