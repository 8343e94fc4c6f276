using System;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace ZaldeNix
{
    /// <summary>
    /// Plays what a capture endpoint records on the default render endpoint, through a buffer.
    /// </summary>
    public class NahimicMicLoopback
    {
        private MMDevice m_captureDevice;
        private string m_captureDeviceId;
        private WasapiCapture m_capture;
        private BufferedWaveProvider m_buffer;
        private WasapiOut m_output;

        public event EventHandler LoopbackStarted;
        public event EventHandler LoopbackStopped;

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// The capture endpoint: the device when given, else the one with this ID.
        /// </summary>
        public void SetMMDevice(MMDevice device, string id)
        {
            m_captureDevice = device;
            m_captureDeviceId = id;
        }

        /// <summary>
        /// Opens the capture and the playback. A 24-bit extensible PCM capture is played as 32-bit
        /// float samples.
        /// </summary>
        public void Init()
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                if (m_captureDevice == null)
                {
                    m_captureDevice = enumerator.GetDevice(m_captureDeviceId);
                }
                m_output = new WasapiOut(enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia), AudioClientShareMode.Shared, true, 100);
            }
            m_capture = new WasapiCapture(m_captureDevice);
            m_buffer = new BufferedWaveProvider(m_capture.WaveFormat);
            m_buffer.DiscardOnBufferOverflow = true;
            m_capture.DataAvailable += (sender, e) => m_buffer.AddSamples(e.Buffer, 0, e.BytesRecorded);

            IWaveProvider provider = m_buffer;
            if (m_capture.WaveFormat.Encoding == WaveFormatEncoding.Extensible && m_capture.WaveFormat.BitsPerSample == 24)
            {
                provider = new SampleExtensibleToWaveProvider(new Pcm24BitExtensibleToSampleProvider(m_buffer));
            }
            m_output.Init(provider);
        }

        public void Play()
        {
            m_capture.StartRecording();
            m_output.Play();
            IsPlaying = true;
            if (LoopbackStarted != null)
            {
                LoopbackStarted(this, EventArgs.Empty);
            }
        }

        public void Stop()
        {
            m_capture.StopRecording();
            m_output.Stop();
            IsPlaying = false;
            if (LoopbackStopped != null)
            {
                LoopbackStopped(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Releases the capture and the playback; SetMMDevice and Init open them again.
        /// </summary>
        public void Uninit()
        {
            if (m_capture != null)
            {
                m_capture.Dispose();
                m_capture = null;
            }
            if (m_output != null)
            {
                m_output.Dispose();
                m_output = null;
            }
            m_buffer = null;
            m_captureDevice = null;
        }
    }
}
