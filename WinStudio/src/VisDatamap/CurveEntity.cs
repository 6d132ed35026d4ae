/*
 * Links a source box to a sink box and reports the centre of each. The centres are computed from
 * each box's current Left, Top, Width and Height with integer division, as BoxEntity.GetCenter
 * does, so the end points follow the boxes when they move.
 */
using System.Windows;

namespace uVisStudio.VisDatamap
{
    public class CurveEntity
    {
        private BoxEntity source;
        private BoxEntity sink;

        public BoxEntity Source 
        {
            get { return source; }
        }

        public BoxEntity Sink
        {
            get { return sink; }
        }

        public CurveEntity (BoxEntity source, BoxEntity sink)
        {
            this.source = source;
            this.sink = sink;
        }

        public Point GetSourcePoint()
        {
            int x = source.Left + source.Width / 2;
            int y = source.Top + source.Height / 2;
            return new Point(x, y);
        }

        public Point GetSinkPoint()
        {
            int x = sink.Left + sink.Width / 2;
            int y = sink.Top + sink.Height / 2;
            return new Point(x, y);
        }
    }
}
