/*
 * Precomputes one pixel point per column of a straight line across an image of the given width.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace SelteLor.Applications.Koala
{
    public class HorizontalBeam
    {
        private readonly ReadOnlyCollection<Point> points;

        public HorizontalBeam(int width, int y1, int y2)
        {
            int height = y2 - y1;
            // Uses integer division; with width 640, y1 120 and y2 200, x 320 gets y 160 and x 639
            // gets y 199.
            points = new ReadOnlyCollection<Point>(Enumerable.Range(0, width).Select(c => new Point(c, c * height / width + y1)).ToList());
        }

        public IEnumerable<Point> Points
        {
            get { return points; }
        }
    }
}
