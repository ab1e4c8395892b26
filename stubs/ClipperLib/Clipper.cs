// Replacement of ClipperLib's Clipper and IntPoint, written from the calls of Room, Floor and
// Ceiling, handing the work on to Clipper2.
namespace ClipperLib
{
    /// <summary>
    /// A point with integer coordinates.
    /// </summary>
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(double x, double y)
        {
            this.X = (long)System.Math.Round(x);
            this.Y = (long)System.Math.Round(y);
        }
    }

    /// <summary>
    /// Clips subject paths with clip paths; the work is handed on to Clipper2's Clipper64.
    /// </summary>
    public class Clipper
    {
        private readonly Clipper2Lib.Clipper64 m_Clipper = new Clipper2Lib.Clipper64();

        public Clipper()
        {
        }

        /// <summary>
        /// The init options are not used.
        /// </summary>
        public Clipper(int initOptions)
        {
        }

        public bool AddPath(System.Collections.Generic.List<IntPoint> path, PolyType polyType, bool closed)
        {
            var points = new Clipper2Lib.Path64(path.ConvertAll(p => new Clipper2Lib.Point64(p.X, p.Y)));
            if (polyType == PolyType.ptClip)
            {
                this.m_Clipper.AddClip(points);
            }
            else if (closed)
            {
                this.m_Clipper.AddSubject(points);
            }
            else
            {
                this.m_Clipper.AddOpenSubject(points);
            }
            return true;
        }

        public bool Execute(ClipType clipType, System.Collections.Generic.List<System.Collections.Generic.List<IntPoint>> solution, PolyFillType fillType)
        {
            var result = new Clipper2Lib.Paths64();
            bool done = this.m_Clipper.Execute(
                (Clipper2Lib.ClipType)System.Enum.Parse(typeof(Clipper2Lib.ClipType), clipType.ToString().Substring(2)),
                (Clipper2Lib.FillRule)System.Enum.Parse(typeof(Clipper2Lib.FillRule), fillType.ToString().Substring(3)),
                result);
            solution.Clear();
            solution.AddRange(result.ConvertAll(p => p.ConvertAll(q => new IntPoint(q.X, q.Y))));
            return done;
        }
    }
}
