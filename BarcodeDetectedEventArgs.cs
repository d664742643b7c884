/*
 * Carries one detection result: how many scanned beams in a frame decoded a barcode, and the first
 * of those decoded codes.
 */
using System;

namespace SelteLor.Applications.Koala
{
    public class BarcodeDetectedEventArgs : EventArgs
    {
        private readonly int countMatches;
        private readonly EAN13Code match;

        public BarcodeDetectedEventArgs(int countMatches, EAN13Code match)
        {
            this.countMatches = countMatches;
            this.match = match;
        }

        public int CountMatches
        {
            get { return countMatches; }
        }

        public EAN13Code Match
        {
            get { return match; }
        }
    }
}
