/*
 * Reports how many milliseconds one frame took to process, as measured by a stopwatch around each
 * frame.
 */
using System;

namespace SelteLor.Applications.Koala
{
    public class ImageProcessedEventArgs : EventArgs
    {
        private readonly long elapsedMilliseconds;

        public ImageProcessedEventArgs(long elapsedMilliseconds)
        {
            this.elapsedMilliseconds = elapsedMilliseconds;
        }

        public long ElapsedMilliseconds
        {
            get { return elapsedMilliseconds; }
        }
    }
}
