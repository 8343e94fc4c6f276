/*
 * Turns 24-bit PCM bytes into float samples, and float samples back into bytes. The base class
 * gives each converter a WaveFormatExtensible at 32 bits with the source's rate and channels. It
 * also keeps a byte buffer that is grown to fit each read and reused across reads.
 */
using System;
using System.Text;
using NAudio.Wave;
using NAudio.Utils;
using NAudio.Wave.SampleProviders;

namespace ZaldeNix
{
    public abstract class SampleExtensibleProviderConverterBase : ISampleProvider
    {
        protected IWaveProvider source;
        private WaveFormat waveFormat;
        protected byte[] sourceBuffer;

        public abstract int Read(float[] buffer, int offset, int count);

        public SampleExtensibleProviderConverterBase(IWaveProvider source)
        {
            this.source = source;

            this.waveFormat = new WaveFormatExtensible(source.WaveFormat.SampleRate, 32, source.WaveFormat.Channels);
        }

        public WaveFormat WaveFormat
        {
            get { return this.waveFormat; }
        }

        protected void EnsureSourceBuffer(int sourceBytesRequired)
        {
            sourceBuffer = BufferHelpers.Ensure(sourceBuffer, sourceBytesRequired);
        }
    }

    public class Pcm24BitExtensibleToSampleProvider : SampleExtensibleProviderConverterBase
    {
        public Pcm24BitExtensibleToSampleProvider(IWaveProvider source)
            : base(source)
        {

        }

        public override int Read(float[] buffer, int offset, int count)
        {
            // Each 24-bit sample takes three bytes, so count samples need count * 3 source bytes.
            int sourceBytesRequired = count * 3;
            EnsureSourceBuffer(sourceBytesRequired);
            // this counts bytes
            int sourceBytesRead = source.Read(sourceBuffer, 0, sourceBytesRequired);
            int destOffset = offset;
            for (int sourceSample = 0; sourceSample < sourceBytesRead; sourceSample += 3)
            {
                // Assembles a little-endian 24-bit value, with the sbyte cast sign-extending the
                // top byte, then scales it by 2^23. For example, bytes 00 00 80 give -8388608 and
                // so -1.0f, while FF FF 7F give 8388607, just under 1.0f.
                buffer[destOffset++] = ((sbyte)sourceBuffer[sourceSample + 2] << 16 |
                                        sourceBuffer[sourceSample + 1] << 8 |
                                        sourceBuffer[sourceSample + 0]) / 8388608.0f;
            }
            return sourceBytesRead / 3;
        }
    }

    public class SampleExtensibleToWaveProvider : IWaveProvider
    {
        private ISampleProvider source;

        public SampleExtensibleToWaveProvider(ISampleProvider source)
        {
            if (source.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat &&
                (source.WaveFormat.Encoding != WaveFormatEncoding.Extensible))
            {
                throw new ArgumentException("Must be already floating point");
            }
            this.source = source;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // WaveBuffer views the same byte array as floats, so the byte count and offset are
            // divided by 4 to get float counts. For example, count 4096 asks for 1024 floats, and
            // the result converts the floats read back into bytes.
            int length = count / 4;
            var waveBuffer = new WaveBuffer(buffer);
            int readSamples = source.Read(waveBuffer.FloatBuffer, offset / 4, length);
            return readSamples * 4;
        }

        public WaveFormat WaveFormat
        {
            get { return source.WaveFormat; }
        }
    }
}
