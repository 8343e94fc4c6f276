using System;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace ZaldeNix
{
    /// <summary>
    /// Plays a wave file on an audio endpoint through WASAPI, once or looped.
    /// </summary>
    public class NahimicAudioPlayer : IDisposable
    {
        private string m_MMDeviceId;
        private WaveStream m_reader;
        private IWaveProvider m_provider;
        private WasapiOut m_output;

        /// <summary>
        /// Raised when the playback ends, by Stop or at the end of the file.
        /// </summary>
        public event EventHandler AudioStopped;

        public bool IsLooped { get; set; }

        /// <summary>
        /// The endpoint to play on; null or empty plays on the default render endpoint.
        /// </summary>
        public void SetMMDevice(string id)
        {
            m_MMDeviceId = id;
        }

        /// <summary>
        /// Opens the file. A 24-bit extensible PCM file is converted to 32-bit float samples.
        /// </summary>
        public void Load(string file)
        {
            m_reader = new WaveFileReader(file);
            if (IsLooped)
            {
                m_reader = new LoopStream(m_reader);
            }
            m_provider = m_reader;
            if (m_reader.WaveFormat.Encoding == WaveFormatEncoding.Extensible && m_reader.WaveFormat.BitsPerSample == 24)
            {
                m_provider = new SampleExtensibleToWaveProvider(new Pcm24BitExtensibleToSampleProvider(m_reader));
            }
        }

        /// <summary>
        /// Starts the playback of the loaded file; true when it started.
        /// </summary>
        public bool Play()
        {
            if (m_provider == null)
            {
                return false;
            }
            MMDevice device;
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                device = string.IsNullOrEmpty(m_MMDeviceId)
                    ? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia)
                    : enumerator.GetDevice(m_MMDeviceId);
            }
            m_output = new WasapiOut(device, AudioClientShareMode.Shared, true, 100);
            m_output.PlaybackStopped += (sender, e) =>
            {
                if (AudioStopped != null)
                {
                    AudioStopped(this, EventArgs.Empty);
                }
            };
            m_output.Init(m_provider);
            m_output.Play();
            return m_output.PlaybackState == PlaybackState.Playing;
        }

        public void Stop()
        {
            if (m_output != null)
            {
                m_output.Stop();
            }
        }

        public void Dispose()
        {
            if (m_output != null)
            {
                m_output.Dispose();
                m_output = null;
            }
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
            m_provider = null;
        }
    }
}
