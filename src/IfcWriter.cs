/*
 * Exports the active CAD document to an IFC file through an xBIM model. Export settings arrive
 * through the ExportData setter before Write runs. Write creates a temporary model, names the
 * project, switches the length unit, then creates a site and one building per distinct building
 * name among the selected layers. It then walks each selected layer, finds or creates its storey
 * and a presentation layer, and passes the document's elements of each selected type on that layer
 * to the element builders before saving. The model sits in a static field so the static helpers
 * can reach it during Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc2x3.MeasureResource;
using Xbim.Ifc2x3.ProductExtension;
using Xbim.Ifc2x3.Kernel;
using Cad.CyAEC;
using Xbim.IO;
using Xbim.XbimExtensions;
using Xbim.Ifc2x3.GeometryResource;
using Xbim.Ifc2x3.GeometricModelResource;
using Xbim.Ifc2x3.TopologyResource;
using Xbim.Ifc2x3.PresentationOrganizationResource;
using Application = Cad.CyCore.Application;
using Cad.CyCore;
using Cad.CyCore.Graphics3D;
using Cad.CyCore.V2D;
using Cad.CyUtil.IO;
using Cad.CyGUI.Base;
using Cad.CyCore.Collections;
using FenviVan.BatiAEC.Elements.Roof;
using System.Windows.Forms;
using Cad.PlugIns.IfcExport.Resources;
using Cad.CyAEC.Elements.Roof;
using Cad.PlugIns.SurfaceEditor;
using Cad.CyAEC.Elements;
using Cad.CyAEC.Model;
using Cad.PlugIns.IfcExport.Elements;

namespace Cad.PlugIns.IfcExport
{
  public class IfcWriter : IGraphics2DWriter
  {
     /// <summary>
     /// One-entry list, filled in the constructor, advertising the ".ifc" file type to the host.
     /// </summary>
     private readonly FileTypeDescriptionList m_FileDescriptions;
     private readonly WriterOptions m_Options;

     private IfcExportData m_ExportData;
     /// <summary>
     /// Assigned by the using block in Write and disposed when it ends, so ChangeUnit and
     /// CreateBuildings work only while Write is running.
     /// </summary>
     private static XbimModel m_Model;
     
    #region Constructors 

    public IfcWriter()
    {
      m_FileDescriptions = new FileTypeDescriptionList(1);
      m_FileDescriptions.Add(new FileTypeDescription(Strings.strIfcFileDescription, 2));
      m_FileDescriptions[0].Extensions[0] = ".ifc";
    }
    #endregion

    #region IWriter Members

    string IWriter.Name
    {
      get { return "IFC File Writer"; }
    }

    FileTypeDescriptionList IWriter.SupportedFileTypes
    {
      get { return m_FileDescriptions; }
    }

    WriterOptions IWriter.WriterOptions
    {
      get { return m_Options; }
    }

    /// <summary>
    /// The object list is ignored; the export always works from the active document.
    /// </summary>
    public virtual bool Write(V2DObjectList v2dObjects, string fileName)
    {
      return Write(fileName);
    }
    #endregion

    public virtual bool Write(string fileName)
    {
      using (m_Model = XbimModel.CreateTemporaryModel())
      {
        // Falls back to a fresh ProjectOwnerAdressData when the document stores none, so the model
        // is still initialised with whatever name that default object holds.
        var owner = (Application.ActiveDocument.DataObjects.GetTypedObject(typeof (ProjectOwnerAdressData)) is ProjectOwnerAdressData address) ? address : new ProjectOwnerAdressData();
       
        m_Model.Initialise(owner.Name, "Mibero", "IFC Export 1.0", "Mibero", "1.0");

        // xBIM edits must happen inside a transaction; the project takes the document's name.
        using (var transaction = m_Model.BeginTransaction("Change Projectname"))
        {
          m_Model.IfcProject.Name = Application.ActiveDocument.DocumentName;
          transaction.Commit();
        }

        // Runs before any geometry is built, so every builder below works with the reloaded unit
        // factors.
        ChangeUnit();
        
        // Keeps only the layers ticked in the export settings, in their original order.
        var foilSelections = GetSelectedFoils(m_ExportData.FoilSelection);

        // Site and buildings must exist before the loop, because the First call below throws when
        // no building carries the story's building name.
        var ifcSite = Site.CreateSite(m_Model, Application.ActiveDocument.DocumentName);
        CreateBuildings(foilSelections, ifcSite);

        // HashSet.Add returns false for a story already seen, which lets the ceiling check below
        // run once per story.
        var storiesWithCeilings = new HashSet<BStory>();
        for (var i = 0; i < foilSelections.Count; i++)
        {
          var foilAec = foilSelections.GetFoil(i) as BFoilAEC;

          // Same filter as CreateBuildings, so every layer that gets past this line has a matching
          // building.
          if (foilAec == null || foilAec.Story.Building == null) continue;

          var story = foilAec.Story;

          // Buildings are matched by name only, so two buildings sharing a name end up in the
          // single IfcBuilding created for that name.
          var ifcBuilding = m_Model.Instances.OfType<IfcBuilding>().First(a => a.Name == story.Building.Props.ObjectName);

          // Both roof shape kinds are gathered from the whole document, unfiltered by layer or
          // story, and are handed to the wall, dormer, room, floor and ceiling builders.
          var roofShapes = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseRoofShapeEx>(false).ToList());
          roofShapes.AddRange(BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseRoofShape>(false).ToList()));

          IfcBuildingStorey ifcStory = null;
          // Storeys are put in the building's decomposition; a storey already created for an
          // earlier layer of the same story is reused, so several layers share one storey.
          IfcRelAggregates ifcRel = m_Model.Instances.OfType<IfcRelAggregates>().FirstOrDefault(r => r.RelatingObject == ifcBuilding);
          if (ifcRel != null)
          {
            ifcStory = ifcRel.RelatedObjects.OfType<IfcBuildingStorey>().FirstOrDefault(g => g.Name == story.Props.ObjectName);
          }
          if (ifcStory == null)
          {
            ifcStory = Story.CreateStory(m_Model, ifcBuilding, story.Props.ObjectName, story.Level);
          }
          IfcPresentationLayerAssignment layer;
          using (XbimReadWriteTransaction txn = m_Model.BeginTransaction("Create Layer"))
          {
            // Each selected layer gets its own presentation layer assignment named after it, and
            // every builder below receives it.
            layer = m_Model.Instances.New<IfcPresentationLayerAssignment>();
            layer.Name = foilAec.NameExtended; // IfcLabel
            txn.Commit();
          }

          if(m_ExportData.TypeSelection.Contains(typeof(BaseWall)))  
          {
            // Dormer walls are excluded here because the dormer builder takes them together with
            // their dormer shapes.
            var walls = BaseObjectCollList.CreateFromList( Application.ActiveDocument.FindBaseObjectsByType<BaseWall>(false).Where(a => a.Foil == foilAec && !a.IsDormerWall && a.ParentStory == story).ToList());
            Wall.BuildWalls(m_Model, walls, ifcStory, roofShapes, m_ExportData, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseDormerShape)))
          {
            var dormerShapes = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseDormerShape>(false).Where(a => a.ParentStory == story && a.Foil == foilAec).ToList());
            var dormerWallsList = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseWall>(false).Where(a => a.IsDormerWall && a.ParentStory == story && a.Foil == foilAec).ToList());
            Dormer.BuildDormers(m_Model, dormerWallsList, ifcStory, roofShapes, story, m_ExportData, dormerShapes, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseStair)))
          {
            // Stairs are filtered by layer only, not by story.
            var stairs = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseStair>(false).Where(a => a.Foil == foilAec).ToList());
            Stair.BuildStairs(m_Model, stairs, ifcStory, story, m_ExportData, layer);
          }

          // Rooms are built whatever the type selection says; the same list also feeds the bearer,
          // support and floor builders.
          var roomsList = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BRoom>(false).Where(a=> a.Foil == foilAec).ToList());

          Room.BuildRooms(m_Model, roomsList, ifcStory, story.Level, roofShapes, layer);

          if (m_ExportData.TypeSelection.Contains(typeof(BaseBearer)))
          {
            var bearers = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseBearer>(false).Where(a => a.Foil == foilAec).ToList());
            Bearer.BuildBearers(m_Model, bearers, ifcStory, roomsList, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseSupport)))
          {
            var supports = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseSupport>(false).Where(a => a.Foil == foilAec).ToList());
            Support.BuildSupports(m_Model, supports, ifcStory, roomsList, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseFloor)))
          {
            // Floors come from the room list, not from a separate document query.
            Floor.BuildFloors(m_Model, roomsList, ifcStory, story.Level, roofShapes, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseCeiling)) && storiesWithCeilings.Add(story))
          {
            // Ceilings are taken from the whole story, not filtered by layer, so they are built
            // on the story's first layer only.
            Ceiling.BuildCeilings(m_Model, story, ifcStory, story.Level, roofShapes, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseSolidConstruction)))
          {
            var solidConstruction = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseSolidConstruction>(false).Where(a => a.Foil == foilAec).ToList());
            SolidConstruction.BuildSolidConstructions(m_Model, ifcStory, solidConstruction, m_ExportData.Points, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BaseSurface)))
          {
            var surfaces = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseSurface>(false).Where(a => a.Foil == foilAec).ToList());
            Elements.Surface.BuildSurfaces(m_Model, ifcStory, surfaces, m_ExportData.Points, layer);
          }

          // Selecting BaseRoofShape exports both roof shape kinds that belong to this story and
          // layer.
          if (m_ExportData.TypeSelection.Contains(typeof(BaseRoofShape)))
          {
            var roofs = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseRoofShapeEx>(false).Where(a => a.ParentStory == story && a.Foil == foilAec).ToList());
            roofs.AddRange(BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BaseRoofShape>(false).Where(a => a.ParentStory == story && a.Foil == foilAec).ToList()));
            Roof.BuildRoofs(m_Model, ifcStory, roofs, m_ExportData, layer);
          }

          if (m_ExportData.TypeSelection.Contains(typeof(BMeshObject)))
          {
            var mesh = BaseObjectCollList.CreateFromList(Application.ActiveDocument.FindBaseObjectsByType<BMeshObject>(false).Where(a => a.Foil == foilAec).ToList());
            // Mesh objects go through the same builder as solid constructions.
            SolidConstruction.BuildSolidConstructions(m_Model, ifcStory, mesh, m_ExportData.Points, layer);
          }
        }
        // The model is saved and closed before the confirmation box; an exception raised anywhere
        // earlier propagates out of Write and skips the save.
        m_Model.SaveAs(fileName, XbimStorageType.IFC);
        m_Model.Close();
        MessageBox.Show(Strings.strExportFinished, Strings.strIfcExportData, MessageBoxButtons.OK);
      }
      return true;
    }

    /// <summary>
    /// Walks m_ExportData.FoilSelection by index and copies each selected foil into a new list,
    /// keeping the original order.
    /// </summary>
    private FoilSelectionList GetSelectedFoils(FoilSelectionList selectionList)
    {
      FoilSelectionList foilSelections = new FoilSelectionList();
      for (int i = 0; i < m_ExportData.FoilSelection.Count; i++)
      {
        if (m_ExportData.FoilSelection.IsSelected(i))
        {
          foilSelections.Add(m_ExportData.FoilSelection.GetFoil(i));
        }
      }
      return foilSelections;
    }

    #region Reaktion attributes

    private IfcFileType ExportFileType
    {
      get
      {
        if (m_ExportData != null)
        {
          return m_ExportData.FileType;
        }
        return IfcFileType.Ifc2X3;
      }
    }

    private double Scale
    {
      get
      {
        if (m_ExportData != null)
        {
          return m_ExportData.ViewManScale;
        }
        return 50;
      }
    }

    private ViewMan2D ViewMan
    {
      get
      {
        if (m_ExportData != null)
        {
          return m_ExportData.RefViewMan;
        }
        return null;
      }
    }

    /// <summary>
    /// Must be assigned before Write is called, because Write reads the foil and type selections
    /// from it directly.
    /// </summary>
    public IfcExportData ExportData
    {
      set { m_ExportData = value; }
    }

    /// <summary>
    /// Looks in the first unit assignment for the metre unit with the milli prefix and clears that
    /// prefix, so lengths are declared in metres instead of millimetres; a length value of 1 then
    /// means 1 m rather than 1 mm. ReloadModelFactors runs even when no assignment is found.
    /// </summary>
    private static void ChangeUnit()
    {
      IfcUnitAssignment ua = m_Model.Instances.OfType<IfcUnitAssignment>().FirstOrDefault();

      if (ua != null)
      {
        using (var txn = m_Model.BeginTransaction("Change Unit"))
        {
          IfcSIUnit milliMetre = ua.Units.OfType<IfcSIUnit>().FirstOrDefault(a => a.Name == IfcSIUnitName.METRE && a.Prefix == IfcSIPrefix.MILLI);
          if(milliMetre != null) milliMetre.Prefix = null;
          txn.Commit();
        }
      }
      m_Model.ReloadModelFactors();
    }
    #endregion

    private static void CreateBuildings(FoilSelectionList foilSelections, IfcSite site)
    {
      // Distinct building names in first-seen order: layers whose stories belong to buildings A, A
      // and B give [A, B].
      List<string> buildingNames = new List<string>();
      for (int i = 0; i < foilSelections.Count; i++)
      {
        var foilAec = foilSelections.GetFoil(i) as BFoilAEC;

        if (foilAec?.Story.Building != null)
        {
          var story = foilAec.Story;
          if (!buildingNames.Contains(story.Building.Props.ObjectName))
          {
            buildingNames.Add(story.Building.Props.ObjectName);
          }
        }
      }
      // When no selected layer belongs to a building, no building is created, and the main loop
      // then skips every layer.
      if (buildingNames.Count > 0)
      {
        Building.CreateBuildings(m_Model, site, buildingNames);
      }
    }
  }
}
