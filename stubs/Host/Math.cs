// Stand-in for the CAD host program's API: vectors, matrices, polygons and planes, computed
// for real from their own data.
namespace Cad.CyMath
{
    using System;

    /// <summary>A 2D vector.</summary>
    [Serializable]
    public struct Vector2
    {
        public double x;
        public double y;

        public Vector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>The vector's X and Y.</summary>
        public Vector2(Vector3 v) : this(v.x, v.y)
        {
        }
    }

    /// <summary>A 3D vector with value equality.</summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public static readonly Vector3 zeroVector = new Vector3(0, 0, 0);

        public double x;
        public double y;
        public double z;

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, double f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        /// <summary>Gets the length.</summary>
        public double Length => Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);

        /// <summary>Gets the vector of length 1 in the same direction.</summary>
        public Vector3 Normalized => this * (1.0 / this.Length);

        /// <summary>The cross product.</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public bool Equals(Vector3 other) => this.x == other.x && this.y == other.y && this.z == other.z;
        public override bool Equals(object obj) => obj is Vector3 v && this.Equals(v);
        public override int GetHashCode() => this.x.GetHashCode() ^ (this.y.GetHashCode() * 397) ^ (this.z.GetHashCode() * 7919);
    }

    /// <summary>An affine transformation: three axes and an origin.</summary>
    [Serializable]
    public class Matrix4
    {
        public Matrix4(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis, Vector3 origin)
        {
            this.XAxis = xAxis;
            this.YAxis = yAxis;
            this.ZAxis = zAxis;
            this.Origin = origin;
        }

        /// <summary>The identity.</summary>
        public static Matrix4 Identity => Translation(Vector3.zeroVector);

        public Vector3 XAxis { get; }
        public Vector3 YAxis { get; }
        public Vector3 ZAxis { get; }
        public Vector3 Origin { get; }

        /// <summary>A translation.</summary>
        public static Matrix4 Translation(Vector3 origin) => new Matrix4(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), origin);

        /// <summary>A frame with the given origin, X axis and Z axis (Y = Z x X).</summary>
        public static Matrix4 Frame(Vector3 origin, Vector3 xAxis, Vector3 zAxis) => new Matrix4(xAxis, Vector3.Cross(zAxis, xAxis), zAxis, origin);

        /// <summary>Transforms a point.</summary>
        public Vector3 Transform(Vector3 p) => this.Origin + this.XAxis * p.x + this.YAxis * p.y + this.ZAxis * p.z;

        /// <summary>The inverse transformation.</summary>
        public Matrix4 Inverse()
        {
            Vector3 a = this.XAxis, b = this.YAxis, c = this.ZAxis;
            double det = a.x * (b.y * c.z - c.y * b.z) - b.x * (a.y * c.z - c.y * a.z) + c.x * (a.y * b.z - b.y * a.z);
            // Rows of the inverse of the 3x3 matrix whose columns are a, b, c.
            Vector3 r0 = Vector3.Cross(b, c) * (1 / det);
            Vector3 r1 = Vector3.Cross(c, a) * (1 / det);
            Vector3 r2 = Vector3.Cross(a, b) * (1 / det);
            var x = new Vector3(r0.x, r1.x, r2.x);
            var y = new Vector3(r0.y, r1.y, r2.y);
            var z = new Vector3(r0.z, r1.z, r2.z);
            var o = this.Origin;
            var origin = (x * o.x + y * o.y + z * o.z) * -1;
            return new Matrix4(x, y, z, origin);
        }
    }
}

namespace Cad.CyMath.Util
{
    /// <summary>The winding of a polygon.</summary>
    public enum WindingRule
    {
        LEFT_HAND_SCREEN_CS,
        Negative,
        Clockwise
    }
}

namespace Cad.CyMath.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>A list of 2D points.</summary>
    [Serializable]
    public class Vector2List : List<Vector2>, ICloneable
    {
        public Vector2List()
        {
        }

        public Vector2List(IEnumerable<Vector2> points) : base(points)
        {
        }

        /// <summary>Removes each point that lies on the line through its neighbours, and repeated points.</summary>
        public void RemoveColinearPoints(bool closed)
        {
            var points = ColinearFilter.Remove(this.ConvertAll(p => new Vector3(p.x, p.y, 0)), closed);
            this.Clear();
            this.AddRange(points.ConvertAll(p => new Vector2(p.x, p.y)));
        }

        public object Clone() => this.Copy();

        public Vector2List Copy() => new Vector2List(this);
    }

    /// <summary>A list of 3D points.</summary>
    [Serializable]
    public class Vector3List : List<Vector3>, ICloneable
    {
        public Vector3List()
        {
        }

        public Vector3List(IEnumerable<Vector3> points) : base(points)
        {
        }

        /// <summary>Removes each point that lies on the line through its neighbours, and repeated points.</summary>
        public void RemoveColinearPoints(bool closed)
        {
            var points = ColinearFilter.Remove(this, closed);
            this.Clear();
            this.AddRange(points);
        }

        public object Clone() => new Vector3List(this);
    }

    internal static class ColinearFilter
    {
        internal static List<Vector3> Remove(List<Vector3> input, bool closed)
        {
            var points = new List<Vector3>(input);
            bool removed = true;
            while (removed && points.Count > 2)
            {
                removed = false;
                for (int i = 0; i < points.Count && points.Count > 2; i++)
                {
                    if (!closed && (i == 0 || i == points.Count - 1))
                    {
                        continue;
                    }
                    Vector3 prev = points[(i + points.Count - 1) % points.Count];
                    Vector3 next = points[(i + 1) % points.Count];
                    Vector3 cross = Vector3.Cross(points[i] - prev, next - points[i]);
                    if (cross.Length <= 1e-9 * Math.Max(1.0, (next - prev).Length))
                    {
                        points.RemoveAt(i);
                        removed = true;
                        i--;
                    }
                }
            }
            return points;
        }
    }
}

namespace Cad.CyMath.Geo2D
{
    using System;
    using System.Linq;
    using Cad.CyMath.Collections;
    using Cad.CyMath.Util;

    /// <summary>A 2D polygon.</summary>
    [Serializable]
    public class Poly2
    {
        public Vector2List Points { get; } = new Vector2List();
        public bool Closed { get; set; }
        public WindingRule Winding { get; set; }

        /// <summary>Moves the points by a transformation (in the XY plane).</summary>
        public void Transform(Matrix4 matrix)
        {
            for (int i = 0; i < this.Points.Count; i++)
            {
                var p = matrix.Transform(new Vector3(this.Points[i].x, this.Points[i].y, 0));
                this.Points[i] = new Vector2(p.x, p.y);
            }
        }

        /// <summary>Reverses the order of the points.</summary>
        public void Revert()
        {
            this.Points.Reverse();
        }

        /// <summary>Whether a point lies inside the polygon (even-odd rule).</summary>
        public bool IsPointInside(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = this.Points.Count - 1; i < this.Points.Count; j = i++)
            {
                Vector2 a = this.Points[i], b = this.Points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>Whether any point of another polygon lies inside this one.</summary>
        public bool IsAnyPointInside(Poly2 other) => other.Points.Any(this.IsPointInside);
    }
}

namespace Cad.CyMath.Geo3D
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cad.CyMath.Collections;
    using Cad.CyVisu.Public;

    /// <summary>A 3D polygon.</summary>
    [Serializable]
    public class Poly3
    {
        public Poly3(IEnumerable<Vector3> points)
        {
            this.Points = new Vector3List(points);
        }

        public Vector3List Points { get; }

        /// <summary>Gets the area.</summary>
        public double Area => this.Normal.Length / 2;

        /// <summary>Gets the plane the polygon lies in; its normal follows the winding.</summary>
        public Plane GetPolygonPlane() => new Plane(this.Points[0], this.Normal.Normalized, this.Points[1] - this.Points[0]);

        // Newell's method: twice the area times the unit normal.
        private Vector3 Normal
        {
            get
            {
                var n = Vector3.zeroVector;
                for (int i = 0; i < this.Points.Count; i++)
                {
                    Vector3 a = this.Points[i], b = this.Points[(i + 1) % this.Points.Count];
                    n += new Vector3((a.y - b.y) * (a.z + b.z), (a.z - b.z) * (a.x + b.x), (a.x - b.x) * (a.y + b.y));
                }
                return n;
            }
        }
    }

    /// <summary>A face: an outer contour and its holes.</summary>
    [Serializable]
    public class Poly3Ex
    {
        public List<Poly3> Contours { get; } = new List<Poly3>();
    }

    /// <summary>A list of faces.</summary>
    [Serializable]
    public class Poly3ExList : List<Poly3Ex>
    {
    }

    /// <summary>A list of polygons.</summary>
    public class Poly3List : List<Poly3>
    {
        /// <summary>Gets the box around every point.</summary>
        public BBox3 GetBBox() => BBox3.Of(this.SelectMany(p => p.Points));
    }

    /// <summary>An axis-aligned box.</summary>
    [Serializable]
    public class BBox3 : IBounds
    {
        public BBox3(Vector3 min, Vector3 max)
        {
            this.Min = min;
            this.Max = max;
        }

        public Vector3 Min { get; }
        public Vector3 Max { get; }
        public Vector3 SphereCenter => this.GetCenter();
        public Vector3 BoxMin => this.Min;

        /// <summary>Gets the centre of the box.</summary>
        public Vector3 GetCenter() => (this.Min + this.Max) * 0.5;

        /// <summary>Gets the box around the points.</summary>
        public static BBox3 Of(IEnumerable<Vector3> points)
        {
            var list = points.ToList();
            return new BBox3(
                new Vector3(list.Min(p => p.x), list.Min(p => p.y), list.Min(p => p.z)),
                new Vector3(list.Max(p => p.x), list.Max(p => p.y), list.Max(p => p.z)));
        }
    }

    /// <summary>A plane through a point, with a normal and an in-plane X direction.</summary>
    [Serializable]
    public class Plane
    {
        private readonly Vector3 m_Point;
        private readonly Vector3 m_Normal;
        private readonly Vector3 m_XAxis;

        public Plane(Vector3 point, Vector3 normal, Vector3 xDirection)
        {
            this.m_Point = point;
            this.m_Normal = normal;
            this.m_XAxis = Vector3.Cross(Vector3.Cross(normal, xDirection), normal).Normalized;
        }

        /// <summary>Gets the point of the plane above or below a plan point.</summary>
        public Vector3 GetPointInPlane(double x, double y)
        {
            Vector3 n = this.m_Normal, p = this.m_Point;
            return new Vector3(x, y, p.z - (n.x * (x - p.x) + n.y * (y - p.y)) / n.z);
        }

        /// <summary>Gets the point of the plane above or below a plan point.</summary>
        public Vector3 GetPointInPlane(Vector2 v) => this.GetPointInPlane(v.x, v.y);

        /// <summary>Gets the matrix from world coordinates into the plane's frame.</summary>
        public Matrix4 CreateInverseMatrix() => Matrix4.Frame(this.m_Point, this.m_XAxis, this.m_Normal).Inverse();
    }
}
