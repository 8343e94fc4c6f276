/*
 * Checks that LoopStream wraps reads of its source back to the start, stops at the end when
 * looping is off, and returns zero for an empty source.
 */
using System.IO;
using NAudio.Wave;
using Xunit;
using ZaldeNix;

namespace Tests
{
    public class LoopStreamTests
    {
        private static WaveStream Source(params byte[] data)
        {
            // 8-bit mono, so each byte is one whole sample and a read of any byte count stays
            // block-aligned.
            return new RawSourceWaveStream(new MemoryStream(data), new WaveFormat(8000, 8, 1));
        }

        [Fact]
        public void ReadWrapsToTheStart()
        {
            LoopStream loop = new LoopStream(Source(1, 2, 3));
            byte[] buffer = new byte[7];

            // Seven bytes from a three-byte source come out as 1, 2, 3, then 1, 2, 3 again, then
            // 1.
            Assert.Equal(7, loop.Read(buffer, 0, 7));
            Assert.Equal(new byte[] { 1, 2, 3, 1, 2, 3, 1 }, buffer);
        }

        [Fact]
        public void WithoutLoopingAReadStopsAtTheEnd()
        {
            LoopStream loop = new LoopStream(Source(1, 2, 3));
            loop.EnableLooping = false;
            byte[] buffer = new byte[7];

            Assert.Equal(3, loop.Read(buffer, 0, 7));
            Assert.Equal(0, loop.Read(buffer, 0, 7));
        }

        [Fact]
        public void AnEmptySourceReturnsZero()
        {
            Assert.Equal(0, new LoopStream(Source()).Read(new byte[4], 0, 4));
        }
    }
}
