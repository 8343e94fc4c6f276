/*
 * Wraps a WaveStream so that reads carry on past its end by rewinding the source to the start,
 * giving an endless stream while EnableLooping is set. Format, length and position all pass
 * straight through to the wrapped source.
 */
using NAudio.Wave;

namespace ZaldeNix
{
    public class LoopStream : WaveStream
    {
        private WaveStream sourceStream;
        public LoopStream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
            this.EnableLooping = true;
        }

        public bool EnableLooping { get; set; }

        public override WaveFormat WaveFormat
        {
            get { return sourceStream.WaveFormat; }
        }

        public override long Length
        {
            get { return sourceStream.Length; }
        }

        public override long Position
        {
            get { return sourceStream.Position; }
            set { sourceStream.Position = value; }
        }

        /// <summary>
        /// Fills the whole request by rewinding when the source runs dry. For example, with count
        /// 1000 and 300 bytes left, it reads 300, gets 0, rewinds, then reads 700 from the start.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int totalBytesRead = 0;

            while (totalBytesRead < count)
            {
                int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead, count - totalBytesRead);
                if (bytesRead == 0)
                {
                    // A zero read at position 0 means the source is empty, so rewinding would spin
                    // forever. With looping off, the method returns a short count instead.
                    if (sourceStream.Position == 0 || !EnableLooping)
                    {
                        // something wrong with the source stream
                        break;
                    }
                    // loop
                    sourceStream.Position = 0;
                }
                totalBytesRead += bytesRead;
            }
            return totalBytesRead;
        }
    }
}
