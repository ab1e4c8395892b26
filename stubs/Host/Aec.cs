// Stand-in for the CAD host program's API: the architectural elements (rooms, stories, walls,
// openings, ceilings, bearers, supports, stairs, constructions, surfaces and roofs), the
// address data and the search of a story's objects.
namespace Cad.CyAEC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cad.CyAEC.Model;
    using Cad.CyCore;
    using Cad.CyCore.Collections;

    /// <summary>Where an object search looks.</summary>
    public enum ObjectSearchScope
    {
        BStory
    }

    /// <summary>The architectural part of a document.</summary>
    public static class AECManager
    {
        public static AECEnvironment GetEnvironment(CyDocument document) => new AECEnvironment(document);
    }

    /// <summary>Searches the objects of a document.</summary>
    public class AECEnvironment
    {
        private readonly CyDocument m_Document;

        internal AECEnvironment(CyDocument document)
        {
            this.m_Document = document;
        }

        /// <summary>Gets the objects of a type (and its subtypes) on a story.</summary>
        public BaseObjectCollList GetObjects(ObjectSearchScope scope, BStory story, Type type)
        {
            return BaseObjectCollList.CreateFromList(this.m_Document.Objects.Where(o => o.ParentStory == story && type.IsInstanceOfType(o)).ToList());
        }
    }

    /// <summary>A foil of a story.</summary>
    [Serializable]
    public class BFoilAEC : BFoil
    {
        [NonSerialized]
        private BStory m_Story;

        public BStory Story { get => this.m_Story; set => this.m_Story = value; }

        /// <summary>Gets the foil's name with its story's.</summary>
        public string NameExtended => this.m_Story == null ? this.Name : this.m_Story.Props.ObjectName + " - " + this.Name;
    }

    /// <summary>The address of the site, with its latitude and longitude (degrees, minutes, seconds).</summary>
    public class ProjectSiteAdressData
    {
        public List<long> Latitude { get; set; }
        public List<long> Longitude { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string PostalCode { get; set; }
        public string Town { get; set; }
        public string CountryCode { get; set; }
    }

    /// <summary>The owner of the project.</summary>
    public class ProjectOwnerAdressData
    {
        public string Name { get; set; }
    }
}

namespace Cad.CyAEC.Collections
{
    using System.Collections.Generic;
    using Cad.CyAEC.Elements;

    /// <summary>A list of openings.</summary>
    public class BaseOpeningList : List<BaseOpening>
    {
    }
}

namespace Cad.CyAEC.Model
{
    using System.Linq;
    using Cad.CyAEC.Collections;
    using Cad.CyAEC.Elements;
    using Cad.CyCore;
    using Cad.CyMath.Geo2D;

    /// <summary>The properties of an object.</summary>
    public class ObjectProps
    {
        public string ObjectName { get; set; }
    }

    /// <summary>A building.</summary>
    public class BBuilding
    {
        public ObjectProps Props { get; } = new ObjectProps();
    }

    /// <summary>A story of a building.</summary>
    public class BStory
    {
        public ObjectProps Props { get; } = new ObjectProps();
        public BBuilding Building { get; set; }
        public CyDocument Document { get; set; }

        /// <summary>Gets the height of the story's floor above zero.</summary>
        public double Level { get; set; }

        /// <summary>Gets the height from floor to floor.</summary>
        public double Height { get; set; }

        /// <summary>Gets the first ceiling of the story, or null.</summary>
        public BaseCeiling GetCeiling() => this.Document.Objects.OfType<BaseCeiling>().FirstOrDefault(c => c.ParentStory == this);
    }

    /// <summary>The floor of a room.</summary>
    public class RoomFloor
    {
        public double Thickness { get; set; }
        public Poly2 Contour { get; set; }
        public BaseOpeningList Openings { get; } = new BaseOpeningList();
    }

    /// <summary>A room: its contour and its floor.</summary>
    public class BRoom : BaseObject
    {
        public ObjectProps Props { get; } = new ObjectProps();
        public Poly2 Contour { get; set; }
        public RoomFloor Floor { get; } = new RoomFloor();

        /// <summary>Gets the room's story.</summary>
        public BStory Story => this.ParentStory;
    }
}

namespace Cad.CyAEC.Elements.Support
{
    /// <summary>The section of a support.</summary>
    public enum SupportType
    {
        Rectangular,
        Elliptical
    }
}

namespace Cad.CyAEC.Elements
{
    using Cad.CyAEC.Collections;
    using Cad.CyAEC.Elements.Support;
    using Cad.CyCore;
    using Cad.CyCore.Graphics3D;
    using Cad.CyMath;
    using Cad.CyMath.Geo2D;

    /// <summary>
    /// A wall from its start along its X axis: plan outline, thickness, height; the
    /// transformation's origin is the start at the wall's base level.
    /// </summary>
    public class BaseWall : BaseObject
    {
        public double Thickness { get; set; }
        public double Height { get; set; }
        public bool IsDormerWall { get; set; }
        public Poly2 TopViewEdgesIntersected { get; set; }
    }

    /// <summary>An opening; its transformation's origin is its bottom centre, its box its size.</summary>
    public abstract class BaseOpening : BaseObject
    {
        /// <summary>The contours an opening has.</summary>
        public enum OpeningContourType
        {
            CONTOUR,
            Bottom
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public double OpeningWidth => this.Width;
        public double OpeningHeight => this.Height;

        /// <summary>Gets the opening's plan rectangle in its own frame.</summary>
        public Poly2 GetOpeningPoly2(OpeningContourType type)
        {
            var poly = new Poly2 { Closed = true };
            poly.Points.AddRange(new[] { new Vector2(this.LocalMin.x, this.LocalMin.y), new Vector2(this.LocalMax.x, this.LocalMin.y), new Vector2(this.LocalMax.x, this.LocalMax.y), new Vector2(this.LocalMin.x, this.LocalMax.y) });
            return poly;
        }
    }

    /// <summary>A door.</summary>
    public class BaseDoor : BaseOpening
    {
    }

    /// <summary>A window.</summary>
    public class BaseWindow : BaseOpening
    {
    }

    /// <summary>A window construction (several windows in one frame).</summary>
    public class BaseWindowConstruction : BaseOpening
    {
    }

    /// <summary>A hole in a wall, floor or ceiling.</summary>
    public class BaseHole : BaseOpening
    {
    }

    /// <summary>A window in a roof.</summary>
    public class BaseRoofWindow : BaseOpening
    {
    }

    /// <summary>A floor (the type of a room's floor slab).</summary>
    public class BaseFloor : BaseObject
    {
    }

    /// <summary>A ceiling; its level is above the story's level.</summary>
    public class BaseCeiling : BaseObject
    {
        public Poly2 Contour { get; set; }
        public double Thickness { get; set; }
        public double Level { get; set; }
        public bool? Automatic { get; set; }
        public BaseOpeningList Openings { get; } = new BaseOpeningList();
    }

    /// <summary>A bearer: its plan outline and height; the transformation's origin gives its base.</summary>
    public class BaseBearer : BaseObject
    {
        public double Height { get; set; }
        public Poly2 TopViewEdgesIntersected { get; set; }
        public Poly2 InnerPoly { get; set; }
    }

    /// <summary>The properties of a support.</summary>
    public class SupportProperties
    {
        public SupportType SupportType { get; set; }
    }

    /// <summary>A support: section and height; the transformation's origin is its base centre.</summary>
    public class BaseSupport : BaseObject
    {
        public double Width { get; set; }
        public double Depth { get; set; }
        public double Height { get; set; }
        public SupportProperties SupportProps { get; } = new SupportProperties();
    }

    /// <summary>A stair; its mesh is given around the centre of its bounds.</summary>
    public class BaseStair : BaseObject
    {
        protected override Matrix4 MeshFrame => Matrix4.Translation(this.GetBounds().SphereCenter);
    }

    /// <summary>A 3D construction.</summary>
    public class BaseSolidConstruction : BConstructionalElement
    {
    }

    /// <summary>A dormer's roof.</summary>
    public class BaseDormerShape : Roof.AECRoofElement
    {
    }
}

namespace Cad.CyAEC.Elements.Roof
{
    using System;
    using System.Linq;
    using Cad.CyCore;
    using Cad.CyMath;
    using Cad.CyMath.Geo3D;

    /// <summary>The layers of a roof.</summary>
    public enum RoofLayerType
    {
        Top
    }

    /// <summary>The style of a roof.</summary>
    public class RoofStyleBaseProperties
    {
        /// <summary>The surfaces of a roof.</summary>
        [Flags]
        public enum RoofSurfaceFlags
        {
            PRODUCTSURFACE = 1,
            Underside = 2,
            TopSurface = 4
        }
    }

    /// <summary>
    /// A gable roof over its box (<see cref="BaseObject.LocalMin"/> to
    /// <see cref="BaseObject.LocalMax"/>, in world coordinates): eaves at the box's bottom
    /// along X, ridge along X in the middle at <see cref="RidgeZ"/>, slabs of
    /// <see cref="Thickness"/>. Its mesh is given in its placement: the centre of its bounds,
    /// its X and Z axes.
    /// </summary>
    public abstract class AECRoofElement : BaseObject
    {
        public double RidgeZ { get; set; }
        public double Thickness { get; set; }

        /// <summary>Gets the height of the eaves.</summary>
        public double GetLevelZ() => this.LocalMin.z;

        /// <summary>Gets the two roof slopes of a layer.</summary>
        public Poly3List GetRoofPolygons(RoofLayerType layer, bool closed) => this.Slopes(this.Thickness);

        protected override Matrix4 MeshFrame => Matrix4.Frame(this.GetBounds().SphereCenter, this.Transformation.Matrix.XAxis, this.Transformation.Matrix.ZAxis);

        /// <summary>
        /// The two slopes raised by an offset, each wound counter-clockwise seen from above, so
        /// that their normals point up, out of the roof.
        /// </summary>
        protected Poly3List Slopes(double offset)
        {
            Vector3 a = this.LocalMin, b = this.LocalMax;
            double e = a.z + offset, r = this.RidgeZ + offset, m = (a.y + b.y) / 2;
            return new Poly3List
            {
                new Poly3(new[] { new Vector3(a.x, a.y, e), new Vector3(b.x, a.y, e), new Vector3(b.x, m, r), new Vector3(a.x, m, r) }),
                new Poly3(new[] { new Vector3(a.x, m, r), new Vector3(b.x, m, r), new Vector3(b.x, b.y, e), new Vector3(a.x, b.y, e) }),
            };
        }
    }

    /// <summary>A roof shape of the extended kind (it does not cut the elements below).</summary>
    public class BaseRoofShapeEx : AECRoofElement
    {
    }
}

namespace FenviVan.BatiAEC.Elements.Roof
{
    using System.Collections.Generic;
    using Cad.CyAEC.Elements.Roof;
    using Cad.CyMath.Geo3D;

    /// <summary>A roof shape whose surfaces cut the rooms, floors and ceilings below.</summary>
    public class BaseRoofShape : AECRoofElement
    {
        /// <summary>Gets the slopes: the underside and product surface at the roof's base, the top surface raised by the thickness.</summary>
        public IEnumerable<Poly3> GetSurfaces(RoofStyleBaseProperties.RoofSurfaceFlags flags)
        {
            return this.Slopes(flags == RoofStyleBaseProperties.RoofSurfaceFlags.TopSurface ? this.Thickness : 0);
        }
    }
}

namespace Cad.PlugIns.SurfaceEditor
{
    using Cad.CyCore;
    using Cad.CyMath;

    /// <summary>A free-form surface; its mesh is given around its transformation's origin.</summary>
    public class BaseSurface : BaseObject
    {
        protected override Matrix4 MeshFrame => Matrix4.Translation(this.Transformation.Matrix.Origin);
    }
}
