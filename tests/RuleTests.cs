/*
 * Tests for the IFC export: each test builds a small plan from text lines through Run.Plan, then
 * checks the dialog data, a dialog-driven export, the writer's entity counts, or one geometry
 * builder working on a temporary xbim model. Data reads the first view of the active document, so
 * every test builds a plan before calling it. NewModel supplies a bare model with a building,
 * storey and layer. Body runs the room, floor or ceiling builder and reports the representation
 * type of the resulting body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Cad.CyAEC;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Model;
using Cad.CyCore;
using Cad.CyCore.Collections;
using Cad.CyCore.Graphics3D;
using Cad.CyCore.V2D;
using Cad.CyMath;
using Cad.CyUtil;
using Cad.PlugIns.IfcExport.Elements;
using FenviVan.BatiAEC.Elements.Roof;
using Xbim.Ifc2x3.ActorResource;
using Xbim.Ifc2x3.Extensions;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.SharedBldgElements;
using Xbim.IO;
using Xunit;
using Application = Cad.CyCore.Application;

namespace Cad.PlugIns.IfcExport.Tests
{
    /// <summary>
    /// The rules and branches the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Plan header with a building, a story and a foil; other tests append element lines to it.
        /// </summary>
        private static readonly string[] OneStory = { "building: Haus", "story: EG; 0; 2.8", "foil: Grundriss" };

        /// <summary>
        /// Only the last path segment's extension changes: no extension gets ".ifc" added, ".IFC"
        /// is kept as written, ".dwg" is replaced, and the dots in "v1.2" are untouched while
        /// "plan.2" becomes "plan.ifc".
        /// </summary>
        [Theory]
        [InlineData("/data/plan", "/data/plan.ifc")]
        [InlineData("/data/plan.IFC", "/data/plan.IFC")]
        [InlineData("/data/plan.dwg", "/data/plan.ifc")]
        [InlineData("/data/v1.2/plan.2", "/data/v1.2/plan.ifc")]
        public void AdaptExtension_ChangesOnlyTheExtension(string path, string expected)
        {
            // Needed only so that Data finds an active document with a view.
            Run.Plan(OneStory);

            Assert.Equal(expected, Data().AdaptExtension(path));
        }

        [Fact]
        public void CreateSelectedEntities_FiltersFoilsAndTypes_AndExpandsContainers()
        {
            // The mesh sits on the second foil, so deselecting that foil later drops it.
            var document = Run.Plan(OneStory.Concat(new[]
            {
                "wall: W; 0 0; 4 0; 0.3; 2.8", "door: D; 2; 0; 1; 2", "room: R; 0.2; 0 0; 4 0; 4 4",
                "roof: shapeex; V; 0 0; 4 4; 2.8; 4; 0.2", "foil: Einrichtung", "mesh: M; 0 0 0; 1 1 1",
            }).ToArray());
            var data = Data();
            data.Initialize();
            // The door is found as the one object whose points all lie within 0.5 of x = 2, the
            // door's position with width 1.
            var door = data.SelectedV2DObjects.Single(o => o.Points.All(p => Math.Abs(p.x - 2) <= 0.5 + 1e-9));

            // Five entities after Initialize, and no container remains because containers are
            // expanded into their parts.
            Assert.Equal(5, data.SelectedEntityCount);
            Assert.DoesNotContain(data.SelectedV2DObjects, o => o is IV2DObjectContainer);
            // The door outline spans x 1.5 to 2.5 (2 ± 1/2); rounding to six places keeps
            // floating-point noise out of the comparison.
            Assert.Equal(new[] { 1.5, 2.5, 2.5, 1.5 }, door.Points.Select(p => Math.Round(p.x, 6)));

            // Removing the second foil (the mesh) and the roof type, then rebuilding, leaves 5 − 2
            // = 3 entities.
            data.FoilSelection.SetSelected(document.Foils[1], false);
            data.TypeSelection.Remove(typeof(BaseRoofShape));
            data.CreateSelectedEntities();
            Assert.Equal(3, data.SelectedEntityCount);
        }

        [Fact]
        public void DialogData_CopyCloneAndSerialization_KeepTheSelection()
        {
            var document = Run.Plan(OneStory.Concat(new[] { "wall: W; 0 0; 4 0; 0.3; 2.8", "foil: Zweiter" }).ToArray());
            var data = Data();
            // Settings that every copy below must carry over.
            data.FileType = IfcFileType.Ifc2X4;
            data.FoilSelection.SetSelected(document.Foils[0], false);
            data.TypeSelection.Remove(typeof(BaseWall));
            var copy = Data();
            data.CopyValuesTo(copy);
            var stream = new MemoryStream();
            // Serialization needs IfcExportData and everything it holds to be serializable.
            new BinaryFormatter().Serialize(stream, data);
            stream.Position = 0;

            // Three ways to copy are checked: CopyValuesTo, Clone and a binary round trip.
            foreach (var other in new[] { copy, (IfcExportData)data.Clone(), (IfcExportData)new BinaryFormatter().Deserialize(stream) })
            {
                Assert.Equal(IfcFileType.Ifc2X4, other.FileType);
                // The foil selection is compared by index: the first foil off, the second still
                // on.
                Assert.Equal(new[] { false, true }, Enumerable.Range(0, 2).Select(other.FoilSelection.IsSelected));
                Assert.Equal(data.TypeSelection, other.TypeSelection);
            }
            // CopyValuesTo rejects null, and it rejects a destination of another CyDialogData
            // type.
            Assert.Throws<BaseArgumentNullException>(() => data.CopyValuesTo(null));
            Assert.Throws<BaseArgumentException>(() => data.CopyValuesTo(new OtherData()));
        }

        [Fact]
        public void Dialog_UncheckedFoilOrCategory_IsLeftOut_AndAnEmptyPlanIsRefused()
        {
            var document = Run.House();
            var host = TestHost.Load();
            string withoutFoil = Run.TempFile(), withoutOpenings = Run.TempFile();

            // The checked-list index picks the list and the item index picks the entry, so this
            // clears item 1 of the first list and the next line clears item 3 of the second.
            Run.Export(() => host.MenuEntries[0].Handler(document.Views[0], "IFCExport"), withoutFoil, form => Uncheck(form, 0, 1));
            Run.Export(() => host.MenuEntries[0].Handler(document.Views[0], "IFCExport"), withoutOpenings, form => Uncheck(form, 1, 3));
            // A plan with no elements; the export collects the captions of any message boxes
            // instead of writing a file.
            Run.Plan(OneStory);
            var captions = Run.Export(() => host.MenuEntries[0].Handler(Application.ActiveDocument.Views[0], "IFCExport"), Run.TempFile());

            // Exports made through the dialog are read back at the temp path plus ".ifc".
            var foilLeftOut = new IfcFile(withoutFoil + ".ifc");
            Assert.Equal((2, 2), (foilLeftOut.Count("IFCPRESENTATIONLAYERASSIGNMENT"), foilLeftOut.Count("IFCBUILDINGELEMENTPROXY")));
            var openingsLeftOut = new IfcFile(withoutOpenings + ".ifc");
            // With the category unchecked, no doors, windows or openings are written, yet all 11
            // standard walls remain.
            Assert.Equal((0, 0, 0, 11), (openingsLeftOut.Count("IFCDOOR"), openingsLeftOut.Count("IFCWINDOW"), openingsLeftOut.Count("IFCOPENINGELEMENT"), openingsLeftOut.Count("IFCWALLSTANDARDCASE")));
            Assert.Equal(new[] { "Achtung!" }, captions);
        }

        [Fact]
        public void Writer_OneBuildingPerName_OneStoreyPerStory_CeilingsOncePerStory()
        {
            // Buildings A and B, with stories EG and OG under A and EG under B, four foils each
            // holding one wall, and one ceiling on F1.
            Run.Plan(
                "building: A", "story: EG; 0; 2.8", "foil: F1", "wall: W1; 0 0; 4 0; 0.3; 2.8", "ceiling: C; manual; 0.2; 0 0; 4 0; 4 4",
                "foil: F2", "wall: W2; 0 4; 4 4; 0.3; 2.8", "story: OG; 2.8; 2.8", "foil: F3", "wall: W3; 0 0; 4 0; 0.3; 2.8",
                "building: B", "story: EG; 0; 2.8", "foil: F4", "wall: W4; 9 0; 12 0; 0.3; 2.8");
            var writer = new IfcWriter { ExportData = Data() };
            string path = Run.TempFile();

            Run.Export(() => writer.Write(path), null);

            var file = new IfcFile(path);
            // Two buildings and three storeys match the distinct names, one layer assignment per
            // foil, and one slab because the ceiling is written once for its story.
            Assert.Equal((2, 3, 4, 4, 1), (file.Count("IFCBUILDING"), file.Count("IFCBUILDINGSTOREY"), file.Count("IFCPRESENTATIONLAYERASSIGNMENT"), file.Count("IFCWALLSTANDARDCASE"), file.Count("IFCSLAB")));
        }

        [Theory]
        [InlineData("Room")]
        [InlineData("Floor")]
        [InlineData("Ceiling")]
        public void RoofBelowTheTop_CutsTheBody_WithoutRoofItIsASweptSolid(string builder)
        {
            // The roof extends 1 beyond the 4 × 4 footprint on every side, so it covers the whole
            // element.
            var document = Run.Plan(OneStory.Concat(new[]
            {
                "room: R; 0.2; 0 0; 4 0; 4 4; 0 4", "ceiling: C; auto; 0.2; 0 0; 4 0; 4 4; 0 4",
                "roof: shape; D; -1 -1; 5 5; -1.5; 2; 0.2",
            }).ToArray());
            var roofs = BaseObjectCollList.CreateFromList(document.FindBaseObjectsByType<BaseRoofShape>(false).ToList());

            // The same plan yields a clipped body with the roofs and a plain swept solid with an
            // empty roof list.
            Assert.Equal("Clipping", Body(builder, document, roofs, out _));
            Assert.Equal("SweptSolid", Body(builder, document, new BaseObjectCollList(), out _));
        }

        [Theory]
        [InlineData("Room")]
        [InlineData("Floor")]
        [InlineData("Ceiling")]
        public void RoofOverBothArmsOfAUShape_CutsEachOverlapApart(string builder)
        {
            // A U outline 6 wide and 4 deep with a notch from x 2 to 4 down to y 1; the roof
            // starts at y 2, so it overlaps the two arms but not the base, giving two separate
            // half-spaces.
            const string U = "0 0; 6 0; 6 4; 4 4; 4 1; 2 1; 2 4; 0 4";
            var document = Run.Plan(OneStory.Concat(new[] { "room: R; 0.2; " + U, "ceiling: C; auto; 0.2; " + U, "roof: shape; D; -1 2; 7 6; -1.5; 2; 0.2" }).ToArray());
            var roofs = BaseObjectCollList.CreateFromList(document.FindBaseObjectsByType<BaseRoofShape>(false).ToList());

            Assert.Equal("Clipping", Body(builder, document, roofs, out var model));
            Assert.Equal(2, model.Instances.OfType<IfcPolygonalBoundedHalfSpace>().Count());
        }

        [Theory]
        [InlineData("Floor", "room: R; 0.2; 0 0; 4 0; 4 4; 0 4", "flooropening: 1 1; 0.5; 0.5")]
        [InlineData("Ceiling", "ceiling: C; manual; 0.2; 0 0; 4 0; 4 4; 0 4", "ceilingopening: 1 1; 0.5; 0.5")]
        public void Opening_CutsTheSlab(string builder, string element, string opening)
        {
            // No roofs here, so the clipping comes from the 0.5 × 0.5 opening alone.
            var document = Run.Plan(OneStory.Concat(new[] { element, opening }).ToArray());

            Assert.Equal("Clipping", Body(builder, document, new BaseObjectCollList(), out _));
        }

        [Fact]
        public void Support_OfNeitherType_FailsValidation_AndLeavesNothingBehind()
        {
            var document = Run.Plan(OneStory.Concat(new[] { "support: S; rect; 1 1; 0.3; 0.3; 2.5" }).ToArray());
            var support = document.FindBaseObjectsByType<BaseSupport>(false).Single();
            var supports = BaseObjectCollList.CreateFromList(document.Objects);
            var model = NewModel(out var storey, out var layer);
            // Instance count before any build, compared after the failed attempt.
            int before = model.Instances.Count();

            // A cast enum value that is neither of the named support types.
            support.SupportProps.SupportType = (Cad.CyAEC.Elements.Support.SupportType)2;
            Support.BuildSupports(model, supports, storey, new BaseObjectCollList(), layer);
            int afterFailure = model.Instances.Count();
            support.SupportProps.SupportType = Cad.CyAEC.Elements.Support.SupportType.Rectangular;
            Support.BuildSupports(model, supports, storey, new BaseObjectCollList(), layer);

            // The failed build left no instances in the model, and the valid build afterward
            // creates exactly one column, named after the support.
            Assert.Equal(before, afterFailure);
            Assert.Equal("S", model.Instances.OfType<IfcColumn>().Single().Name);
        }

        /// <summary>
        /// An empty first street line is dropped, and non-empty lines keep their order.
        /// </summary>
        [Theory]
        [InlineData("", "Hinterhaus", new[] { "Hinterhaus" })]
        [InlineData("Hauptstraße 1", "Hinterhaus", new[] { "Hauptstraße 1", "Hinterhaus" })]
        public void Building_AddressLines(string street1, string street2, string[] expected)
        {
            var document = Run.Plan(OneStory);
            document.DataObjects.Add(new ProjectSiteAdressData { Street1 = street1, Street2 = street2, PostalCode = "12345", Town = "Musterstadt", CountryCode = "DE", Latitude = new List<long> { 52, 31 }, Longitude = new List<long> { 13, 24 } });
            var model = NewModel(out _, out _);

            // NewModel already made an unnamed building, so the new "Haus" building is the last
            // one.
            Building.CreateBuildings(model, Site.CreateSite(model, "Grundstück"), new List<string> { "Haus" });

            var address = model.Instances.OfType<IfcBuilding>().Last().BuildingAddress;
            Assert.Equal(expected, address.AddressLines);
            Assert.Equal(("12345", "Musterstadt", "DE"), (address.PostalCode, address.Town, address.Country));
        }

        private static IfcExportData Data()
        {
            // The cast throws if the first view is not a 2D view map.
            return new IfcExportData(((ViewMap2D)Application.ActiveDocument.Views[0].ViewMap).ViewMan2D);
        }

        private static void Uncheck(Form dialog, int list, int index)
        {
            // Only direct child controls of the form are searched, and the list argument counts
            // CheckedListBox controls in their Controls order.
            dialog.Controls.OfType<CheckedListBox>().ElementAt(list).SetItemChecked(index, false);
        }

        /// <summary>Builds the element of the first story with a builder; gives its body's representation type.</summary>
        private static string Body(string builder, CyDocument document, BaseObjectCollList roofs, out XbimModel model)
        {
            model = NewModel(out var storey, out var layer);
            var rooms = BaseObjectCollList.CreateFromList(document.FindBaseObjectsByType<BRoom>(false).ToList());
            // The story comes from the first object, so the plan must contain at least one object.
            var story = document.Objects[0].ParentStory;
            if (builder == "Room")
            {
                Room.BuildRooms(model, rooms, storey, story.Level, roofs, layer);
                // The body is read from the space's second representation, and Single requires
                // exactly one space.
                return model.Instances.OfType<IfcSpace>().Single().Representation.Representations[1].RepresentationType;
            }
            if (builder == "Floor")
            {
                Floor.BuildFloors(model, rooms, storey, story.Level, roofs, layer);
            }
            else
            {
                // The ceiling builder takes the story rather than the room list.
                Ceiling.BuildCeilings(model, story, storey, story.Level, roofs, layer);
            }
            // Both slab builders must produce exactly one slab for Single to pass.
            return model.Instances.OfType<IfcSlab>().Single().GetFirstShapeRepresentation().RepresentationType;
        }

        private static XbimModel NewModel(out IfcBuildingStorey storey, out IfcPresentationLayerAssignment layer)
        {
            var model = XbimModel.CreateTemporaryModel();
            model.Initialise("Tester", "Mibero", "IFC Export 1.0", "Mibero", "1.0");
            IfcBuilding building;
            // xbim creates instances only inside a transaction; the building and the layer are
            // committed together.
            using (var txn = model.BeginTransaction("Test"))
            {
                building = model.Instances.New<IfcBuilding>();
                layer = model.Instances.New<IfcPresentationLayerAssignment>(l => l.Name = "Layer");
                txn.Commit();
            }
            // The storey is created after the commit, under the building just made.
            storey = Story.CreateStory(model, building, "EG", 0);
            return model;
        }

        /// <summary>
        /// A minimal dialog data of another type, used only to make CopyValuesTo reject a
        /// mismatched destination; its own CopyValuesTo does nothing and Clone returns the same
        /// instance.
        /// </summary>
        [Serializable]
        private sealed class OtherData : Cad.CyGUI.Base.CyDialogData
        {
            public override Type DialogType => typeof(Form);

            public override void CopyValuesTo(Cad.CyGUI.Base.CyDialogData destination)
            {
            }

            public override object Clone() => this;
        }
    }
}
