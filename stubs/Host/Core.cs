// Stand-in for the CAD host program's API: the application, the document, its objects, foils
// and views, categories, and the scene nodes and meshes of the objects.
namespace Cad.CyCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Cad.CyAEC.Elements;
    using Cad.CyCore.Graphics3D;
    using Cad.CyCore.V2D;
    using Cad.CyGUI.Base;
    using Cad.CyMath;
    using Cad.CyMath.Geo3D;
    using Cad.CyVisu.Public;

    /// <summary>The host application.</summary>
    public static class Application
    {
        /// <summary>Gets or sets the open document.</summary>
        public static CyDocument ActiveDocument { get; set; }

        /// <summary>Gets or sets the identity of the host; the stand-in is the host the plug-in is made for.</summary>
        public static Guid AppGuid { get; set; } = new Guid("{F31195C4-204B-41D3-9988-13370C5A091A}");

        /// <summary>Gets the document manager.</summary>
        public static DocManager DocManager { get; } = new DocManager();

        /// <summary>Gets or sets the main window as dialog owner.</summary>
        public static IWin32Window MDIWindow { get; set; }

        /// <summary>Gets or sets the main window.</summary>
        public static Control MDIForm { get; set; }

        /// <summary>Gets the categories of the object types.</summary>
        public static Categories Categories { get; } = Categories.CreateDefault();

        /// <summary>Gets the map from a type that the host keeps internal to its public base type (null: none).</summary>
        public static Dictionary<Type, Type> InternalDict { get; } = new Dictionary<Type, Type>
        {
            { typeof(Cad.CyAEC.Elements.Roof.BaseRoofShapeEx), typeof(FenviVan.BatiAEC.Elements.Roof.BaseRoofShape) },
            { typeof(Cad.CyAEC.Model.BRoom), null },
        };
    }

    /// <summary>Opens views.</summary>
    public class DocManager
    {
        /// <summary>Adds a 2D top view to the active document.</summary>
        public void New2DView()
        {
            var document = Application.ActiveDocument;
            document.Views.Add(new CyView(new ViewMap2D(new ViewManTopView(document))));
        }
    }

    /// <summary>A document object.</summary>
    public interface IBaseObject
    {
        /// <summary>Gets the foil the object lies on.</summary>
        BFoil Foil { get; }
    }

    /// <summary>A view.</summary>
    public interface IView
    {
        IViewMap ViewMap { get; }
    }

    /// <summary>What a view shows.</summary>
    public interface IViewMap
    {
    }

    /// <summary>A view of the document.</summary>
    public class CyView : IView
    {
        public CyView(IViewMap map)
        {
            this.ViewMap = map;
        }

        public IViewMap ViewMap { get; }
    }

    /// <summary>A foil (layer) of the document.</summary>
    [Serializable]
    public class BFoil
    {
        public string Name { get; set; }
    }

    /// <summary>A category of object types.</summary>
    [Serializable]
    public class Category
    {
        public Category(string name, params Type[] types)
        {
            this.Name = name;
            this.Types = types;
        }

        public string Name { get; }
        public Type[] Types { get; }

        public override string ToString() => this.Name;
    }

    /// <summary>A set of categories.</summary>
    [Serializable]
    public class Categories : List<Category>
    {
        internal static Categories CreateDefault()
        {
            return new Categories
            {
                new Category("Wände", typeof(BaseWall)),
                new Category("Öffnungen", typeof(BaseDoor), typeof(BaseWindow), typeof(BaseWindowConstruction), typeof(BaseHole), typeof(BaseRoofWindow)),
                new Category("Decken und Böden", typeof(BaseFloor), typeof(BaseCeiling)),
                new Category("Tragwerk", typeof(BaseBearer), typeof(BaseSupport)),
                new Category("Treppen", typeof(BaseStair)),
                new Category("Dach", typeof(FenviVan.BatiAEC.Elements.Roof.BaseRoofShape), typeof(BaseDormerShape)),
                new Category("3D", typeof(BaseSolidConstruction), typeof(BMeshObject), typeof(Cad.PlugIns.SurfaceEditor.BaseSurface)),
            };
        }

        public Category FindCategoryByType(Type type) => this.FirstOrDefault(c => c.Types.Contains(type));

        public bool ContainsCategory(Category category) => this.Contains(category);

        public void AddCategory(Category category) => this.Add(category);
    }

    /// <summary>The transformation of an object.</summary>
    public class CyTransformation
    {
        public Matrix4 Matrix { get; set; } = Matrix4.Identity;
    }

    /// <summary>
    /// An object of the document: a box in its own frame (<see cref="LocalMin"/>,
    /// <see cref="LocalMax"/>, placed by <see cref="Transformation"/>).
    /// </summary>
    public abstract class BaseObject : IBaseObject
    {
        public BFoil Foil { get; set; }
        public Cad.CyAEC.Model.BStory ParentStory { get; set; }
        public string ItemDescription { get; set; }
        public Guid ObjectGuid { get; } = Guid.NewGuid();
        public CyTransformation Transformation { get; } = new CyTransformation();
        public List<BaseObject> Children { get; } = new List<BaseObject>();
        public Vector3 LocalMin { get; set; }
        public Vector3 LocalMax { get; set; }

        /// <summary>Gets the box around the object in world coordinates.</summary>
        public IBounds GetBounds() => BBox3.Of(this.WorldCorners());

        /// <summary>Gets a box mesh of the object, in the frame its exporter places it in.</summary>
        public ISceneNode GetVisualizationObject()
        {
            var toFrame = this.MeshFrame.Inverse();
            var c = this.WorldCorners().Select(toFrame.Transform).ToArray();
            // Corners: bit 0 = X max, bit 1 = Y max, bit 2 = Z max; each face wound outwards.
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            var node = new SceneNode();
            foreach (var face in faces)
            {
                var polygon = new Poly3Ex();
                polygon.Contours.Add(new Poly3(face.Select(i => c[i])));
                node.Faces.Add(polygon);
            }
            return node;
        }

        /// <summary>Gets the frame the mesh is given in: world coordinates unless an exporter places the object elsewhere.</summary>
        protected virtual Matrix4 MeshFrame => Matrix4.Identity;

        private IEnumerable<Vector3> WorldCorners()
        {
            Vector3 a = this.LocalMin, b = this.LocalMax;
            for (int i = 0; i < 8; i++)
            {
                yield return this.Transformation.Matrix.Transform(new Vector3((i & 1) == 0 ? a.x : b.x, (i & 2) == 0 ? a.y : b.y, (i & 4) == 0 ? a.z : b.z));
            }
        }
    }

    /// <summary>A document: its objects, foils, stories and views.</summary>
    public class CyDocument : CyDialogObject
    {
        public string DocumentName { get; set; }
        public List<BaseObject> Objects { get; } = new List<BaseObject>();
        public List<BFoil> Foils { get; } = new List<BFoil>();
        public List<IView> Views { get; } = new List<IView>();

        /// <summary>Gets the objects of a type and its subtypes.</summary>
        public IEnumerable<T> FindBaseObjectsByType<T>(bool visibleOnly) => this.Objects.OfType<T>();

        /// <summary>Gets every foil, each selected.</summary>
        public Cad.CyCore.Collections.FoilSelectionList GetFoilSelectionList(bool visibleOnly)
        {
            var list = new Cad.CyCore.Collections.FoilSelectionList();
            this.Foils.ForEach(list.Add);
            return list;
        }
    }
}

namespace Cad.CyCore.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>A list of document objects.</summary>
    public class BaseObjectCollList : List<IBaseObject>
    {
        public static BaseObjectCollList CreateFromList<T>(List<T> list) where T : IBaseObject
        {
            var result = new BaseObjectCollList();
            result.AddRange(list.Cast<IBaseObject>());
            return result;
        }
    }

    /// <summary>Foils, each selected or not.</summary>
    [Serializable]
    public class FoilSelectionList
    {
        private readonly List<BFoil> m_Foils = new List<BFoil>();
        private readonly List<bool> m_Selected = new List<bool>();

        public FoilSelectionList()
        {
        }

        public FoilSelectionList(FoilSelectionList source)
        {
            this.m_Foils.AddRange(source.m_Foils);
            this.m_Selected.AddRange(source.m_Selected);
        }

        public int Count => this.m_Foils.Count;

        public BFoil GetFoil(int index) => this.m_Foils[index];

        public bool IsSelected(int index) => this.m_Selected[index];

        public bool IsSelected(BFoil foil)
        {
            int index = this.m_Foils.IndexOf(foil);
            return index >= 0 && this.m_Selected[index];
        }

        /// <summary>Adds a selected foil.</summary>
        public void Add(BFoil foil)
        {
            this.m_Foils.Add(foil);
            this.m_Selected.Add(true);
        }

        public void SetSelected(BFoil foil, bool selected)
        {
            int index = this.m_Foils.IndexOf(foil);
            if (index >= 0)
            {
                this.m_Selected[index] = selected;
            }
        }
    }

    /// <summary>A list of object types.</summary>
    [Serializable]
    public class TypeList : List<Type>
    {
        public TypeList()
        {
        }

        public TypeList(TypeList source) : base(source)
        {
        }
    }
}

namespace Cad.CyVisu.Public
{
    using Cad.CyMath;
    using Cad.CyMath.Geo3D;

    /// <summary>The bounds of an object.</summary>
    public interface IBounds
    {
        Vector3 SphereCenter { get; }
        Vector3 BoxMin { get; }
    }

    /// <summary>A node of the scene: an object's mesh.</summary>
    public interface ISceneNode
    {
        ISceneNode Clone(bool withChildren, bool withMaterials);
    }

    /// <summary>A scene node holding faces.</summary>
    public class SceneNode : ISceneNode
    {
        public Poly3ExList Faces { get; } = new Poly3ExList();

        public ISceneNode Clone(bool withChildren, bool withMaterials)
        {
            var clone = new SceneNode();
            clone.Faces.AddRange(this.Faces);
            return clone;
        }
    }
}

namespace Cad.CyCore.Graphics3D
{
    using System.Linq;
    using Cad.CyMath.Geo3D;
    using Cad.CyVisu.Public;

    /// <summary>A constructional element with a 3D body.</summary>
    public abstract class BConstructionalElement : BaseObject
    {
    }

    /// <summary>A mesh: faces in world coordinates.</summary>
    public class BMeshObject : BConstructionalElement
    {
        /// <summary>Makes a mesh of a scene node's faces.</summary>
        public BMeshObject(CyDocument document, ISceneNode node, string name)
        {
            this.ItemDescription = name;
            this.FacesPolys.AddRange(((SceneNode)node).Faces);
            var box = BBox3.Of(this.FacesPolys.SelectMany(f => f.Contours).SelectMany(c => c.Points));
            this.LocalMin = box.Min;
            this.LocalMax = box.Max;
        }

        public Poly3ExList FacesPolys { get; } = new Poly3ExList();
    }
}
