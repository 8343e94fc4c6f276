/*
 * Checks the 24-bit PCM to float sample converter and the float sample to byte provider, including
 * refusal of a non-float input format and writing at a buffer offset.
 */
using System;
using System.IO;
using NAudio.Wave;
using Xunit;
using ZaldeNix;

namespace Tests
{
    public class SampleExtensibleProviderConvertersTests
    {
        private static IWaveProvider Pcm24(params byte[] data)
        {
            // Mono 24-bit at 48 kHz, so each sample is three little-endian bytes.
            return new RawSourceWaveStream(new MemoryStream(data), new WaveFormatExtensible(48000, 24, 1));
        }

        [Fact]
        public void Pcm24BitSamplesAreSignExtendedAndScaled()
        {
            // The bytes 00 00 80 read as 0x800000, which sign-extends to -8388608 and divides by
            // 8388608 to give -1.0; FF FF 7F is 8388607, just below 1.
            var provider = new Pcm24BitExtensibleToSampleProvider(Pcm24(0x00, 0x00, 0x80, 0xFF, 0xFF, 0x7F));
            float[] buffer = new float[4];

            // Four floats are asked for, but six bytes hold only two samples.
            Assert.Equal(2, provider.Read(buffer, 0, 4));
            Assert.Equal(-1.0f, buffer[0]);
            Assert.Equal(8388607 / 8388608.0f, buffer[1]);
        }

        [Fact]
        public void SampleToWaveProviderRefusesPcm()
        {
            Assert.Throws<ArgumentException>(() => new SampleExtensibleToWaveProvider(new PcmSampleProvider()));
        }

        [Fact]
        public void SampleToWaveProviderReturnsBytesAtTheOffset()
        {
            var provider = new SampleExtensibleToWaveProvider(
                new Pcm24BitExtensibleToSampleProvider(Pcm24(0x00, 0x00, 0x80, 0x00, 0x00, 0x40)));
            byte[] buffer = new byte[16];

            // Two floats make eight bytes, written from offset 4, so the first four bytes stay
            // zero; the bytes 00 00 40 are 4194304, which gives 0.5.
            Assert.Equal(8, provider.Read(buffer, 4, 12));
            Assert.Equal(0f, BitConverter.ToSingle(buffer, 0));
            Assert.Equal(-1.0f, BitConverter.ToSingle(buffer, 4));
            Assert.Equal(0.5f, BitConverter.ToSingle(buffer, 8));
        }

        /// <summary>
        /// An ISampleProvider that reports a 16-bit PCM format.
        /// </summary>
        private class PcmSampleProvider : ISampleProvider
        {
            public WaveFormat WaveFormat
            {
                get { return new WaveFormat(8000, 16, 1); }
            }

            public int Read(float[] buffer, int offset, int count)
            {
                return 0;
            }
        }
    }
}
