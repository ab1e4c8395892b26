/*
 * Reads a text plan into a new document, one element per line. Read splits each line into a
 * lowercased kind and its semicolon-separated values and passes them to State.Add. State keeps the
 * latest building, story, foil, wall, room, ceiling and roof, so the order of lines matters: a
 * story before its foils, a foil before the elements on it, a wall before its openings, a room or
 * ceiling before its openings, and a roof before its roof windows. Read reports parse failures
 * with the path, the line number and the line's text, then adds one top view once all lines are
 * read.
 */
namespace HostDemo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Cad.CyAEC;
    using Cad.CyAEC.Elements;
    using Cad.CyAEC.Elements.Roof;
    using Cad.CyAEC.Model;
    using Cad.CyCore;
    using Cad.CyCore.Graphics3D;
    using Cad.CyCore.V2D;
    using Cad.CyMath;
    using Cad.CyMath.Geo2D;
    using Cad.PlugIns.SurfaceEditor;
    using FenviVan.BatiAEC.Elements.Roof;

    /// <summary>
    /// Reads a plan file into a document. One element a line, <c>kind: value; value; ...</c>;
    /// points are <c>x y</c> (or <c>x y z</c>), heights are above the current story's level.
    /// </summary>
    public static class PlanReader
    {
        public static CyDocument Read(string path)
        {
            // The document takes the file name without folder or extension; for example,
            // plans/house.txt gives house.
            var reader = new State { Document = new CyDocument { DocumentName = Path.GetFileNameWithoutExtension(path) } };
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are trimmed first, so indented comments and lines holding only blanks are
                // skipped as well.
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                // Only the first colon splits the line, so the values may contain further colons.
                // For example, "Wall: W1; 0 0; 5 0; 0.3; 2.5" gives kind wall and a = [W1, 0 0, 5
                // 0, 0.3, 2.5].
                int colon = line.IndexOf(':');
                try
                {
                    if (colon < 0)
                    {
                        throw new FormatException("kein ':'");
                    }
                    // The kind is lowercased, so Wall and WALL both match the cases in State.Add.
                    reader.Add(line.Substring(0, colon).Trim().ToLowerInvariant(), line.Substring(colon + 1).Split(';').Select(a => a.Trim()).ToArray());
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException || e is ArgumentOutOfRangeException)
                {
                    // Only the four caught exception types are rewrapped: too few values give
                    // IndexOutOfRangeException, and a missing current story, wall, room, ceiling
                    // or roof gives NullReferenceException. The line number is i + 1, so it counts
                    // from one, and the original message is kept in brackets.
                    throw new FormatException(string.Format("{0}, Zeile {1}: \"{2}\" kann nicht gelesen werden ({3})", path, i + 1, line, e.Message));
                }
            }
            // The view is added after the loop, so it covers every element that was read.
            reader.Document.Views.Add(new CyView(new ViewMap2D(new ViewManTopView(reader.Document))));
            return reader.Document;
        }

        /// <summary>
        /// Holds the document being filled and the most recent element of each kind. Every line
        /// reads these fields or replaces one of them.
        /// </summary>
        private sealed class State
        {
            public CyDocument Document;
            private BBuilding m_Building;
            private BStory m_Story;
            private BFoilAEC m_Foil;
            private BaseWall m_Wall;
            private BRoom m_Room;
            private BaseCeiling m_Ceiling;
            private AECRoofElement m_Roof;

            /// <summary>
            /// Absolute level of the current story. Heights given in the plan are added to it, and
            /// it throws NullReferenceException until a story line has been read.
            /// </summary>
            private double Level => this.m_Story.Level;

            public void Add(string kind, string[] a)
            {
                switch (kind)
                {
                    case "building":
                        // The building is only remembered so that later stories can refer to it;
                        // it is not added to the document's objects here.
                        this.m_Building = new BBuilding();
                        this.m_Building.Props.ObjectName = a[0];
                        break;
                    case "story":
                        // story: name; level; height. A later story replaces this one for all
                        // following lines.
                        this.m_Story = new BStory { Building = this.m_Building, Document = this.Document, Level = Number(a[1]), Height = Number(a[2]) };
                        this.m_Story.Props.ObjectName = a[0];
                        break;
                    case "foil":
                        // A foil needs a current story and becomes the layer for every element
                        // added after it.
                        this.m_Foil = new BFoilAEC { Name = a[0], Story = this.m_Story ?? throw new FormatException("Layer ohne Geschoss") };
                        this.Document.Foils.Add(this.m_Foil);
                        break;
                    case "site":
                        // site: street 1; street 2; postal code; town; country code; latitude;
                        // longitude. The two angles are space-separated whole numbers.
                        this.Document.DataObjects.Add(new ProjectSiteAdressData { Street1 = a[0], Street2 = a[1], PostalCode = a[2], Town = a[3], CountryCode = a[4], Latitude = Angle(a[5]), Longitude = Angle(a[6]) });
                        break;
                    case "owner":
                        this.Document.DataObjects.Add(new ProjectOwnerAdressData { Name = a[0] });
                        break;
                    case "wall":
                    case "dormerwall":
                        // Walls and dormer walls are parsed the same way and differ only in the
                        // IsDormerWall flag.
                        this.AddWall(a, kind == "dormerwall");
                        break;
                    case "door":
                        // All four opening kinds are attached to the most recently read wall.
                        this.AddOpening(new BaseDoor(), a);
                        break;
                    case "window":
                        this.AddOpening(new BaseWindow(), a);
                        break;
                    case "windowconstruction":
                        this.AddOpening(new BaseWindowConstruction(), a);
                        break;
                    case "hole":
                        this.AddOpening(new BaseHole(), a);
                        break;
                    case "room":
                        // room: name; floor thickness; then three or more points. The floor uses
                        // the same contour, and the box runs from the story level up to the
                        // story's height.
                        this.m_Room = this.Add(new BRoom { Contour = Polygon(a.Skip(2)) }, a[0]);
                        this.m_Room.Props.ObjectName = a[0];
                        this.m_Room.Floor.Thickness = Number(a[1]);
                        this.m_Room.Floor.Contour = this.m_Room.Contour;
                        this.SetBox(this.m_Room, this.m_Room.Contour, 0, this.m_Story.Height);
                        break;
                    case "flooropening":
                        // Adds a flat hole at the story level to the floor of the most recent
                        // room.
                        this.m_Room.Floor.Openings.Add(PlanOpening(a, this.Level));
                        break;
                    case "ceiling":
                        double thickness = Number(a[2]);
                        // ceiling: name; auto or anything else; thickness; points. The ceiling
                        // sits at the top of the story: with height 2.6 and thickness 0.2, Level
                        // is 2.4 and the box spans 2.4 to 2.6 above the story level.
                        this.m_Ceiling = this.Add(new BaseCeiling { Automatic = a[1] == "auto", Thickness = thickness, Level = this.m_Story.Height - thickness, Contour = Polygon(a.Skip(3)) }, a[0]);
                        this.SetBox(this.m_Ceiling, this.m_Ceiling.Contour, this.m_Ceiling.Level, this.m_Story.Height);
                        break;
                    case "ceilingopening":
                        // The ceiling level is relative to the story, so the story level is added.
                        // With the story at 3.0 and the ceiling at 2.4, the hole lies at 5.4.
                        this.m_Ceiling.Openings.Add(PlanOpening(a, this.Level + this.m_Ceiling.Level));
                        break;
                    case "bearer":
                        this.AddBearer(a);
                        break;
                    case "support":
                        // support: name; rect or anything else for elliptical; foot point; width;
                        // depth; height. The box is centred on the foot in plan and rises from the
                        // story level.
                        var support = this.Add(new BaseSupport { Width = Number(a[3]), Depth = Number(a[4]), Height = Number(a[5]) }, a[0]);
                        support.SupportProps.SupportType = a[1] == "rect" ? Cad.CyAEC.Elements.Support.SupportType.Rectangular : Cad.CyAEC.Elements.Support.SupportType.Elliptical;
                        var foot = Point(a[2]);
                        support.Transformation.Matrix = Matrix4.Translation(new Vector3(foot.x, foot.y, this.Level));
                        support.LocalMin = new Vector3(-support.Width / 2, -support.Depth / 2, 0);
                        support.LocalMax = new Vector3(support.Width / 2, support.Depth / 2, support.Height);
                        break;
                    case "stair":
                        // stair and construction: name; two corner points whose heights are above
                        // the story level.
                        this.Box(this.Add(new BaseStair(), a[0]), a[1], a[2]);
                        break;
                    case "construction":
                        this.Box(this.Add(new BaseSolidConstruction(), a[0]), a[1], a[2]);
                        break;
                    case "surface":
                        var surface = this.Box(this.Add(new BaseSurface(), a[0]), a[1], a[2]);
                        // Moves the box's lower corner into the transformation. For example,
                        // corners 1 2 0 and 4 6 0.2 at level 0 give a translation to (1, 2, 0) and
                        // a local box from 0 0 0 to 3 4 0.2.
                        surface.Transformation.Matrix = Matrix4.Translation(surface.LocalMin);
                        surface.LocalMax -= surface.LocalMin;
                        surface.LocalMin = Vector3.zeroVector;
                        break;
                    case "mesh":
                        // This construction is never added to the document; it only provides the
                        // visualization object for the mesh.
                        var body = this.Box(new BaseSolidConstruction(), a[1], a[2]);
                        this.Add(new BMeshObject(this.Document, body.GetVisualizationObject(), a[0]), a[0]);
                        break;
                    case "roof":
                        this.AddRoof(a);
                        break;
                    case "roofwindow":
                        // roofwindow: name; position; width; height. It is built without Add, so
                        // no foil is required, and the z of the position counts from the story
                        // level.
                        var roofWindow = new BaseRoofWindow { ItemDescription = a[0], Foil = this.m_Foil, ParentStory = this.m_Story, Width = Number(a[2]), Height = Number(a[3]) };
                        var at = Point(a[1]);
                        roofWindow.Transformation.Matrix = Matrix4.Translation(new Vector3(at.x, at.y, this.Level + at.z));
                        roofWindow.LocalMin = new Vector3(-roofWindow.Width / 2, -0.1, 0);
                        roofWindow.LocalMax = new Vector3(roofWindow.Width / 2, 0.1, roofWindow.Height);
                        // The window becomes a child of the most recent roof and is also added to
                        // the document.
                        this.m_Roof.Children.Add(roofWindow);
                        this.Document.Objects.Add(roofWindow);
                        break;
                    default:
                        // Read adds the file and line to this message.
                        throw new FormatException("unbekannte Art \"" + kind + "\"");
                }
            }

            private T Add<T>(T item, string name) where T : BaseObject
            {
                item.ItemDescription = name;
                // Any element built through here needs a current foil. The method returns the item
                // so that calls can be chained.
                item.Foil = this.m_Foil ?? throw new FormatException("Element ohne Layer");
                item.ParentStory = this.m_Story;
                this.Document.Objects.Add(item);
                return item;
            }

            /// <summary>wall: name; x1 y1; x2 y2; thickness; height</summary>
            private void AddWall(string[] a, bool dormer)
            {
                // wall: the frame starts at the first point at the story level, its x axis points
                // toward the second point, and z points up. With ends 0 0 and 4 3 and thickness
                // 0.3, the wall is 5 long and spans y from -0.15 to 0.15.
                Vector3 start = Point(a[1]), end = Point(a[2]);
                double thickness = Number(a[3]);
                this.m_Wall = this.Add(new BaseWall { Thickness = thickness, Height = Number(a[4]), IsDormerWall = dormer }, a[0]);
                var x = (end - start).Normalized;
                this.m_Wall.Transformation.Matrix = Matrix4.Frame(new Vector3(start.x, start.y, this.Level), x, new Vector3(0, 0, 1));
                this.m_Wall.LocalMin = new Vector3(0, -thickness / 2, 0);
                this.m_Wall.LocalMax = new Vector3((end - start).Length, thickness / 2, this.m_Wall.Height);
                // Outline reads both the matrix and the box, so it must run after both are set.
                this.m_Wall.TopViewEdgesIntersected = Outline(this.m_Wall);
            }

            /// <summary>door, window, ...: name; offset of the centre from the wall's start; sill; width; height</summary>
            private void AddOpening(BaseOpening opening, string[] a)
            {
                opening.Width = Number(a[3]);
                opening.Height = Number(a[4]);
                var frame = this.m_Wall.Transformation.Matrix;
                // The opening's frame uses the wall's axes, with its origin at offset a[1] along
                // the wall and sill a[2] above the wall base.
                opening.Transformation.Matrix = Matrix4.Frame(frame.Transform(new Vector3(Number(a[1]), 0, Number(a[2]))), frame.XAxis, frame.ZAxis);
                // The opening box is centred on that point along the wall and spans the full wall
                // thickness.
                opening.LocalMin = new Vector3(-opening.Width / 2, -this.m_Wall.Thickness / 2, 0);
                opening.LocalMax = new Vector3(opening.Width / 2, this.m_Wall.Thickness / 2, opening.Height);
                // The opening is added to the document first, then to the wall's children.
                this.m_Wall.Children.Add(this.Add(opening, a[0]));
            }

            /// <summary>bearer: name; x1 y1; x2 y2; width; height; bottom</summary>
            private void AddBearer(string[] a)
            {
                Vector3 start = Point(a[1]), end = Point(a[2]);
                double width = Number(a[3]);
                var bearer = this.Add(new BaseBearer { Height = Number(a[4]) }, a[0]);
                // bearer: this works like a wall, but its base is raised by a[5] above the story
                // level.
                bearer.Transformation.Matrix = Matrix4.Frame(new Vector3(start.x, start.y, this.Level + Number(a[5])), (end - start).Normalized, new Vector3(0, 0, 1));
                bearer.LocalMin = new Vector3(0, -width / 2, 0);
                bearer.LocalMax = new Vector3((end - start).Length, width / 2, bearer.Height);
                bearer.TopViewEdgesIntersected = Outline(bearer);
                // The plan rectangle serves as both the intersected outline and the inner polygon.
                bearer.InnerPoly = Outline(bearer);
            }

            /// <summary>roof: shape|shapeex|dormer; name; x1 y1; x2 y2; eaves; ridge; thickness</summary>
            private void AddRoof(string[] a)
            {
                // a[0] selects the roof class; any other value throws FormatException.
                AECRoofElement roof = a[0] == "shape" ? new BaseRoofShape() : a[0] == "shapeex" ? new BaseRoofShapeEx() : a[0] == "dormer" ? (AECRoofElement)new BaseDormerShape() : throw new FormatException("Dachart \"" + a[0] + "\"");
                this.m_Roof = this.Add(roof, a[1]);
                Vector3 min = Point(a[2]), max = Point(a[3]);
                roof.RidgeZ = this.Level + Number(a[5]);
                roof.Thickness = Number(a[6]);
                // The box uses absolute plan corners with no transformation. With level 3, eaves
                // 0.5, ridge 4 and thickness 0.3: min z is 3.5, RidgeZ is 7 and max z is 7.3.
                roof.LocalMin = new Vector3(min.x, min.y, this.Level + Number(a[4]));
                roof.LocalMax = new Vector3(max.x, max.y, roof.RidgeZ + roof.Thickness);
            }

            /// <summary>A box from two corners, heights above the story's level.</summary>
            private T Box<T>(T item, string min, string max) where T : BaseObject
            {
                // Only the z of each corner is raised; the object gets no transformation.
                item.LocalMin = Point(min) + new Vector3(0, 0, this.Level);
                item.LocalMax = Point(max) + new Vector3(0, 0, this.Level);
                return item;
            }

            private void SetBox(BaseObject item, Poly2 contour, double bottom, double top)
            {
                // The box is the contour's plan bounding rectangle, running from bottom to top
                // above the story level.
                item.LocalMin = new Vector3(contour.Points.Min(p => p.x), contour.Points.Min(p => p.y), this.Level + bottom);
                item.LocalMax = new Vector3(contour.Points.Max(p => p.x), contour.Points.Max(p => p.y), this.Level + top);
            }
        }

        /// <summary>flooropening, ceilingopening: x y of the centre; width; depth</summary>
        private static BaseHole PlanOpening(string[] a, double z)
        {
            var centre = Point(a[0]);
            var hole = new BaseHole { Width = Number(a[1]) };
            hole.Transformation.Matrix = Matrix4.Translation(new Vector3(centre.x, centre.y, z));
            // The hole is flat: both corners have z 0, and the translation sets its height.
            hole.LocalMin = new Vector3(-hole.Width / 2, -Number(a[2]) / 2, 0);
            hole.LocalMax = new Vector3(hole.Width / 2, Number(a[2]) / 2, 0);
            return hole;
        }

        /// <summary>The plan rectangle of an object's box.</summary>
        private static Poly2 Outline(BaseObject item)
        {
            var m = item.Transformation.Matrix;
            Vector3 a = item.LocalMin, b = item.LocalMax;
            var poly = new Poly2 { Closed = true };
            // These are the bottom corners of the local box, taken in order around the rectangle,
            // moved by the object's matrix and then reduced to plan points.
            foreach (var p in new[] { new Vector3(a.x, a.y, 0), new Vector3(b.x, a.y, 0), new Vector3(b.x, b.y, 0), new Vector3(a.x, b.y, 0) })
            {
                poly.Points.Add(new Vector2(m.Transform(p)));
            }
            return poly;
        }

        private static Poly2 Polygon(IEnumerable<string> points)
        {
            var poly = new Poly2 { Closed = true };
            poly.Points.AddRange(points.Select(p => new Vector2(Point(p))));
            // Fewer than three points cannot enclose an area, so they are rejected as a format
            // error.
            if (poly.Points.Count < 3)
            {
                throw new FormatException("weniger als drei Punkte");
            }
            return poly;
        }

        private static Vector3 Point(string text)
        {
            // Runs of spaces count as one separator. Two numbers give z = 0, and three numbers set
            // z.
            double[] v = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
            if (v.Length < 2 || v.Length > 3)
            {
                throw new FormatException("Punkt \"" + text + "\"");
            }
            return new Vector3(v[0], v[1], v.Length == 3 ? v[2] : 0);
        }

        private static List<long> Angle(string text)
        {
            // Each part must be a whole number; "48 8 30" gives [48, 8, 30].
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(long.Parse).ToList();
        }

        private static double Number(string text)
        {
            // The invariant culture means a dot is always the decimal sign, whatever the system's
            // settings; exponents such as 1e-3 are accepted.
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
