// Stand-in for Unity's audio and for UnityWebRequest's audio download: an Ogg Vorbis file named by
// a file:// address is decoded for real with NVorbis; nothing is played out loud.
using System;
using System.IO;
using System.Threading.Tasks;
using NVorbis;

namespace UnityEngine
{
    public enum AudioType { OGGVORBIS = 14 }

    public class AudioClip : Object
    {
        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private readonly string url;
        internal AudioClip clip;

        public UnityWebRequest(string url) => this.url = url;

        public Result result { get; private set; }

        public string error { get; private set; }

        /// <summary>Decodes beside the frames; the operation is done when the clip or the error is there.</summary>
        public AsyncOperation SendWebRequest() => new AsyncOperation(Task.Run(Download));

        private void Download()
        {
            string path = new Uri(url).LocalPath;
            try
            {
                using (var reader = new VorbisReader(path))
                {
                    var buffer = new float[reader.SampleRate * reader.Channels];
                    int frames = 0;
                    for (int read; (read = reader.ReadSamples(buffer, 0, buffer.Length)) > 0;)
                    {
                        frames += read / reader.Channels;
                    }
                    clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), frames, reader.Channels, reader.SampleRate, false);
                }
                result = Result.Success;
            }
            catch (FileNotFoundException)
            {
                error = "Cannot connect to destination host: no file at " + path;
                result = Result.ConnectionError;
            }
            catch (Exception ex)
            {
                error = "Not Ogg Vorbis audio: " + ex.Message;
                result = Result.DataProcessingError;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored in this stub, and every file is decoded as Ogg Vorbis; Unity uses
        /// it to choose the decoder.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
