// Stand-in for the CAD host program's API: 2D views, their view managers and the 2D objects
// that stand for the document's objects in a plan view.
namespace Cad.CyCore.V2D
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Cad.CyAEC.Model;
    using Cad.CyCore.Collections;
    using Cad.CyMath;
    using Cad.CyMath.Collections;
    using Cad.CyVisu.Public;

    /// <summary>A 2D object: a polyline.</summary>
    public class V2DObject
    {
        public Vector2List Points { get; } = new Vector2List();

        internal virtual V2DObject Copy()
        {
            var copy = new V2DObject();
            copy.Points.AddRange(this.Points);
            return copy;
        }

        internal virtual void Transform(Matrix4 matrix)
        {
            for (int i = 0; i < this.Points.Count; i++)
            {
                var p = matrix.Transform(new Vector3(this.Points[i].x, this.Points[i].y, 0));
                this.Points[i] = new Vector2(p.x, p.y);
            }
        }
    }

    /// <summary>A 2D object holding other 2D objects, placed by its transformation.</summary>
    public interface IV2DObjectContainer
    {
        V2DObjectCollList V2DObjects { get; }
        Matrix4 Transformation { get; }
    }

    /// <summary>A group of 2D objects (a symbol).</summary>
    public class V2DGroup : V2DObject, IV2DObjectContainer
    {
        public V2DObjectCollList V2DObjects { get; } = new V2DObjectCollList();
        public Matrix4 Transformation { get; set; } = Matrix4.Identity;
    }

    /// <summary>A list of 2D objects.</summary>
    public class V2DObjectList : List<V2DObject>
    {
    }

    /// <summary>The 2D objects of one document object.</summary>
    public class V2DObjectCollList : List<V2DObject>
    {
        public V2DObjectCollList()
        {
        }

        public V2DObjectCollList(V2DObjectCollList source) : base(source)
        {
        }

        /// <summary>Gets copies of the objects.</summary>
        public V2DObjectCollList Copy()
        {
            var copy = new V2DObjectCollList();
            copy.AddRange(this.Select(o => o.Copy()));
            return copy;
        }

        /// <summary>Moves every object by a transformation.</summary>
        public void Transform(Matrix4 matrix) => this.ForEach(o => o.Transform(matrix));
    }

    /// <summary>What a view leaves out.</summary>
    public class ViewVisibilities
    {
        public List<BFoil> ExcludedFoils { get; } = new List<BFoil>();
        public List<Type> ExcludedBaseObjectTypes { get; } = new List<Type>();
    }

    /// <summary>The manager of a 2D view: its view maps, visibilities and 2D objects.</summary>
    public class ViewMan2D : IEnumerable<IViewMap>
    {
        private List<IViewMap> m_Maps = new List<IViewMap>();

        public ViewMan2D(CyDocument document)
        {
            this.ViewManDoc = document;
        }

        public CyDocument ViewManDoc { get; }
        public ViewVisibilities ViewVisibilities { get; private set; } = new ViewVisibilities();
        public double Scale { get; set; } = 100;

        /// <summary>Gets each visible object with its 2D objects, after <see cref="InsertAllObjects"/>.</summary>
        public Dictionary<BaseObject, V2DObjectCollList> ObjectV2DDictionary { get; private set; }

        public void Add(IViewMap map) => this.m_Maps.Add(map);

        /// <summary>A copy with the same document, scale and visibilities, and no view maps.</summary>
        public object Clone()
        {
            var clone = (ViewMan2D)this.MemberwiseClone();
            clone.ViewVisibilities = new ViewVisibilities();
            clone.ViewVisibilities.ExcludedFoils.AddRange(this.ViewVisibilities.ExcludedFoils);
            clone.ViewVisibilities.ExcludedBaseObjectTypes.AddRange(this.ViewVisibilities.ExcludedBaseObjectTypes);
            clone.m_Maps = new List<IViewMap>();
            return clone;
        }

        /// <summary>Makes the 2D objects of every visible object: its plan outline, a symbol group for an opening.</summary>
        public void InsertAllObjects()
        {
            this.ObjectV2DDictionary = new Dictionary<BaseObject, V2DObjectCollList>();
            foreach (var item in this.ViewManDoc.Objects)
            {
                if (this.ViewVisibilities.ExcludedFoils.Contains(item.Foil) || this.ViewVisibilities.ExcludedBaseObjectTypes.Any(t => t.IsInstanceOfType(item)))
                {
                    continue;
                }
                var box = (Cad.CyMath.Geo3D.BBox3)item.GetBounds();
                var outline = new V2DObject();
                if (item is BRoom room)
                {
                    outline.Points.AddRange(room.Contour.Points);
                }
                else
                {
                    outline.Points.AddRange(new[] { new Vector2(box.Min.x, box.Min.y), new Vector2(box.Max.x, box.Min.y), new Vector2(box.Max.x, box.Max.y), new Vector2(box.Min.x, box.Max.y) });
                }
                var objects = new V2DObjectCollList();
                if (item is Cad.CyAEC.Elements.BaseOpening)
                {
                    var symbol = new V2DGroup { Transformation = item.Transformation.Matrix };
                    symbol.V2DObjects.Add(outline);
                    outline.Transform(item.Transformation.Matrix.Inverse());
                    objects.Add(symbol);
                }
                else
                {
                    objects.Add(outline);
                }
                this.ObjectV2DDictionary[item] = objects;
            }
        }

        public IEnumerator<IViewMap> GetEnumerator() => this.m_Maps.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>The manager of a top view.</summary>
    public class ViewManTopView : ViewMan2D
    {
        public ViewManTopView(CyDocument document) : base(document)
        {
        }
    }

    /// <summary>A 2D map shown in a view.</summary>
    public class ViewMap2D : IViewMap
    {
        public ViewMap2D(ViewMan2D viewMan)
        {
            this.ViewMan2D = viewMan;
            viewMan.Add(this);
        }

        public ViewMan2D ViewMan2D { get; }
        public ViewMan2D ViewMan => this.ViewMan2D;
    }
}
