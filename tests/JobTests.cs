/*
 * Drives the plug-in end to end, one test per job a host performs: connecting, browsing, reading,
 * selecting, editing, drawing, saving a connection name, adding layers by command, and COM
 * registration. Each test builds its own folder through Fixture and calls the same interfaces a
 * host would, so the assertions pin down what the host sees. The connect and persist tests depend
 * on the factory remembering the last opened connection, which Create names when given null
 * properties. The command test feeds the folder path through console input. The registration test
 * writes and then removes registry keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using gView.ArcGis.Geodatabase.UI;
using Microsoft.Win32;
using Xunit;

namespace gView.ArcGis.Geodatabase.Tests
{
    /// <summary>
    /// One test a job, through the plug-in as the host joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Create with null properties names the connection opened last, with BrowseName "GeoJSON:
        /// " plus the folder's own name. Given properties, as with the second folder, it names
        /// those instead. The class ID is compared against a fixed literal.
        /// </summary>
        [Fact]
        public void Connect_OpensWorkspaceAndCreatesNameOfLastConnection()
        {
            string folder = Fixture.Folder("points");
            IWorkspaceFactory factory = new gvWorkspaceFactory();

            Assert.IsType<gvFeatureWorkspace>(factory.Open(Fixture.Properties(folder), 0));
            IWorkspaceName name = factory.Create(null, null, null, 0);

            Assert.IsType<gvWorkspaceName>(name);
            Assert.Equal("GeoJSON: " + Path.GetFileName(folder), name.BrowseName);
            Assert.Equal(folder, name.ConnectionProperties.GetProperty("connectionstring"));
            Assert.Equal("gView GIS Data Connections", factory.get_WorkspaceDescription(true));
            Assert.Equal(esriWorkspaceType.esriRemoteDatabaseWorkspace, factory.WorkspaceType);
            string other = Fixture.Folder("lines");
            Assert.Equal("GeoJSON: " + Path.GetFileName(other), factory.Create(null, null, Fixture.Properties(other), 0).BrowseName);
            Assert.Equal("{c95db8b6-b072-4f8c-9ce1-5dd309a26cec}", factory.GetClassID().Value);
        }

        /// <summary>
        /// A second OpenFeatureClass with the same name must return the very same object. An
        /// unknown name gives null rather than throwing. Subsets lists every class in the folder.
        /// </summary>
        [Fact]
        public void Browse_OpensClassesAndListsSubsets()
        {
            IFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("points", "lines"));
            IFeatureClass points = workspace.OpenFeatureClass("points");

            Assert.Same(points, workspace.OpenFeatureClass("points"));
            Assert.Null(workspace.OpenFeatureClass("rivers"));
            Assert.Equal(new[] { "lines", "points" }, Names(points.FeatureDataset.Subsets));
        }

        /// <summary>
        /// Walks the enumeration until Next gives null, then sorts the names so the result does not
        /// depend on the order in which the plug-in enumerates.
        /// </summary>
        internal static List<string> Names(IEnumDataset datasets)
        {
            List<string> names = new List<string>();
            for (IDataset dataset = datasets.Next(); dataset != null; dataset = datasets.Next())
                names.Add(dataset.Name);
            names.Sort();
            return names;
        }

        /// <summary>
        /// The extent 1,1 to 20,20 comes from the points (1,1), (5,5) and (20,20), and the box
        /// 0..10 intersects only the first two. HEIGHT &lt; 4 matches 2.5 and 3.5, so RowCount
        /// gives 2. The polygon's ring has 5 points because its last point repeats the first.
        /// </summary>
        [Fact]
        public void Read_SearchesWithWhereClauseAndSpatialFilterAndBringsGeometriesAcross()
        {
            string folder = Fixture.Folder("points", "lines", "areas", "groups");
            IFeatureWorkspace workspace = Fixture.Open(folder);
            IFeatureClass points = workspace.OpenFeatureClass("points");

            Assert.Equal(esriGeometryType.esriGeometryPoint, points.ShapeType);
            IEnvelope extent = ((IGeoDataset)points).Extent;
            Assert.Equal(new[] { 1.0, 1.0, 20.0, 20.0 }, new[] { extent.XMin, extent.YMin, extent.XMax, extent.YMax });

            List<IFeature> found = Fixture.All(points.Search(Fixture.Where("FLOORS > 1"), false));
            Assert.Equal(new[] { 2, 3 }, found.Select(f => f.OID));
            Assert.Equal("b", found[0].get_Value(points.FindField("NAME")));
            Assert.Equal(5.0, ((IPoint)found[0].Shape).X);
            Assert.Equal(new[] { 1, 2 }, Fixture.OIDs(points.Search(Fixture.Box(0, 0, 10, 10, esriSpatialRelEnum.esriSpatialRelIntersects), false)));
            Assert.Equal(new[] { 3 }, Fixture.OIDs(points.Update(Fixture.Where("NAME = 'c'"), false)));
            Assert.Equal("c", points.GetFeature(3).get_Value(points.FindField("NAME")));
            Assert.Equal(new[] { 1, 3 }, Fixture.OIDs(points.GetFeatures(new[] { 1, 3 }, false)));
            Assert.Equal(2, ((ITable)points).GetRow(2).OID);
            Assert.Equal(2, ((ITable)points).RowCount(Fixture.Where("HEIGHT < 4")));
            Assert.Equal(1, ((ITable)points).Search(null, false).NextRow().OID);

            Assert.Equal(2, ((IPointCollection)workspace.OpenFeatureClass("lines").GetFeature(1).Shape).PointCount);
            Assert.Equal(5, ((IPointCollection)((IGeometryCollection)workspace.OpenFeatureClass("areas").GetFeature(1).Shape).get_Geometry(0)).PointCount);
            Assert.IsAssignableFrom<IPolygon>(workspace.OpenFeatureClass("areas").GetFeature(1).Shape);
            Assert.Equal(2, ((IPointCollection)workspace.OpenFeatureClass("groups").GetFeature(1).Shape).PointCount);
        }

        /// <summary>
        /// Select with FLOORS &gt; 1 holds ids 2 and 3, and Add(1) appends to them; the ID
        /// enumerator yields them in that order and then -1. Search with a where clause that only
        /// "b" meets is expected to yield all three ids in ascending order. A set built directly
        /// starts empty, so its search yields nothing even for a box covering features 1 and 2.
        /// </summary>
        [Fact]
        public void Select_GivesSelectionSetWhoseIdsAndSearchFollowTheFilter()
        {
            IFeatureClass points = Fixture.Class("points");

            ISelectionSet selection = points.Select(Fixture.Where("FLOORS > 1"), esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionNormal, null);
            selection.Add(1);

            Assert.IsType<gvSelectionSet>(selection);
            IEnumIDs ids = selection.IDs;
            Assert.Equal(new[] { 2, 3, 1, -1 }, new[] { ids.Next(), ids.Next(), ids.Next(), ids.Next() });
            ICursor cursor;
            selection.Search(Fixture.Where("NAME = 'b'"), false, out cursor);
            Assert.Equal(new[] { 1, 2, 3 }, Fixture.OIDs((IFeatureCursor)cursor));
            new gvSelectionSet((gvFeatureClass)points).Search(Fixture.Box(0, 0, 10, 10, esriSpatialRelEnum.esriSpatialRelIntersects), false, out cursor);
            Assert.Empty(Fixture.OIDs((IFeatureCursor)cursor));
        }

        /// <summary>
        /// The move vector runs from (0,0) to (10,0), so feature 1 goes from x 1 to x 11. Feature
        /// 2's new name is never stored, yet search sees it during the session. Feature 3 is
        /// removed by a DeleteSet called on feature 1, and feature 1 survives, so only the set's
        /// content decides what is deleted. After StopEditing(true), a fresh workspace reads ids 1,
        /// 2 and 4, with id 4 being the created feature. The name index from the first class also
        /// works on the reopened one.
        /// </summary>
        [Fact]
        public void Edit_SessionShowsEditsAndStopEditingWritesThemToTheDataSet()
        {
            string folder = Fixture.Folder("points");
            gvFeatureWorkspace workspace = Fixture.Open(folder);
            IFeatureClass points = workspace.OpenFeatureClass("points");
            int name = points.FindField("NAME");
            workspace.StartEditing(false);

            IFeature moved = points.GetFeature(1);
            ILine vector = new LineClass();
            vector.FromPoint = Fixture.Point(0, 0);
            vector.ToPoint = Fixture.Point(10, 0);
            ((IFeatureEdit)moved).MoveSet(Fixture.Set(moved), vector);
            points.GetFeature(2).set_Value(name, "B");
            IFeature created = points.CreateFeature();
            created.Shape = Fixture.Point(7, 7);
            created.set_Value(name, "new");
            IFeature deleted = points.GetFeature(3);
            ((IFeatureEdit)moved).DeleteSet(Fixture.Set(deleted));

            Assert.Equal(3, Fixture.All(points.Search(new QueryFilterClass(), false)).Count);
            Assert.Equal(new[] { 2 }, Fixture.OIDs(points.Search(Fixture.Where("NAME = 'B'"), false)));
            workspace.StopEditing(true);

            IFeatureClass reopened = Fixture.Open(folder).OpenFeatureClass("points");
            List<IFeature> stored = Fixture.All(reopened.Search(null, false));
            Assert.Equal(new[] { 1, 2, 4 }, stored.Select(f => f.OID));
            Assert.Equal(11.0, ((IPoint)stored[0].Shape).X);
            Assert.Equal(new object[] { "a", "B", "new" }, stored.Select(f => f.get_Value(name)));
            Assert.Equal(7.0, ((IPoint)stored[2].Shape).Y);
        }

        /// <summary>
        /// Drawing the geography phase puts exactly one entry on the display, keyed by the geometry
        /// type name "Polyline" and holding the line's two points. The feature's InvalidArea holds
        /// one geometry whose envelope reaches x 100, and it has been invalidated exactly once.
        /// </summary>
        [Fact]
        public void Draw_LayerDrawsEachFeatureOnTheDisplayAndFeatureMarksItsArea()
        {
            IFeatureClass lines = Fixture.Class("lines");
            SimpleDisplayClass display = new SimpleDisplayClass();

            new gvFeatureLayer(lines).Draw(esriDrawPhase.esriDPGeography, display, null);

            Assert.Equal("Polyline", display.Drawn.Single().Key);
            Assert.Equal(2, ((IPointCollection)display.Drawn[0].Value).PointCount);
            InvalidAreaClass area = (InvalidAreaClass)((IFeatureDraw)lines.GetFeature(1)).InvalidArea;
            Assert.Equal(100.0, ((IGeometry)area.Added.Single()).Envelope.XMax);
            Assert.Equal(1, area.InvalidateCount);
        }

        /// <summary>
        /// A new gvWorkspaceName reads back from the same stream what Save wrote. It keeps the
        /// BrowseName and opens a workspace whose points class counts 3 features.
        /// </summary>
        [Fact]
        public void Persist_SavedNameLoadsAndOpensAgain()
        {
            IWorkspaceFactory factory = new gvWorkspaceFactory();
            factory.Open(Fixture.Properties(Fixture.Folder("points")), 0);
            gvWorkspaceName name = (gvWorkspaceName)factory.Create(null, null, null, 0);
            IStream stream = new MemoryBlobStreamClass();

            name.Save(stream, 0);
            gvWorkspaceName loaded = new gvWorkspaceName();
            loaded.Load(stream);

            Assert.Equal(name.BrowseName, loaded.BrowseName);
            Assert.Equal(3, ((IFeatureWorkspace)loaded.Open()).OpenFeatureClass("points").FeatureCount(null));
        }

        /// <summary>
        /// OnClick reads one line, the folder path, from the console; the test replaces the console
        /// input with a reader holding the two-class folder. One gvFeatureLayer per class lands on
        /// the focus map. The names are sorted because layer order is not asserted.
        /// </summary>
        [Fact]
        public void AddCommand_PutsOneLayerAClassOnTheFocusMap()
        {
            ApplicationClass app = new ApplicationClass();
            AddFeatureDatabaseCmd command = new AddFeatureDatabaseCmd();
            Console.SetIn(new StringReader(Fixture.Folder("points", "lines") + Environment.NewLine));

            command.OnCreate(app);
            command.OnClick();

            Assert.True(command.Enabled);
            Assert.Equal(16, command.Bitmap.Width);
            List<string> names = new List<string>();
            for (int i = 0; i < app.FocusMap.LayerCount; i++)
                names.Add(Assert.IsType<gvFeatureLayer>(app.FocusMap.get_Layer(i)).Name);
            names.Sort();
            Assert.Equal(new[] { "lines", "points" }, names);
        }

        /// <summary>
        /// Registers both types, reads their Implemented Categories subkeys under the classes root,
        /// then unregisters them and expects both keys to be empty or gone. The factory's three
        /// category ids are fixed literals; the command's are the ControlsCommands and MxCommands
        /// ids.
        /// </summary>
        [Fact]
        public void Register_AddsAndRemovesComponentCategories()
        {
            Register(typeof(gvWorkspaceFactory), typeof(ComRegisterFunctionAttribute));
            Register(typeof(AddFeatureDatabaseCmd), typeof(ComRegisterFunctionAttribute));

            Assert.Equal(new[] { "{07BC056E-DB8A-11D1-AA81-00C04FA33A15}", "{40FC6ED5-2438-11CF-A3DB-080036F12502}", "{C0CE08F6-9CC1-11D0-B4AD-0000F8037368}" }, Categories(typeof(gvWorkspaceFactory)));
            Assert.Equal(new[] { ControlsCommands.CATID, MxCommands.CATID }.Select(id => id.ToString("B").ToUpperInvariant()).OrderBy(s => s).ToArray(), Categories(typeof(AddFeatureDatabaseCmd)));

            Register(typeof(gvWorkspaceFactory), typeof(ComUnregisterFunctionAttribute));
            Register(typeof(AddFeatureDatabaseCmd), typeof(ComUnregisterFunctionAttribute));

            Assert.Empty(Categories(typeof(gvWorkspaceFactory)));
            Assert.Empty(Categories(typeof(AddFeatureDatabaseCmd)));
        }

        /// <summary>
        /// Calls the method that carries the attribute, as the registering tool does.
        /// </summary>
        private static void Register(Type type, Type attribute)
        {
            // Single throws unless exactly one static non-public method of the type carries the
            // attribute. That method receives the type itself as its one argument.
            type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Single(m => m.IsDefined(attribute)).Invoke(null, new object[] { type });
        }

        /// <summary>
        /// A missing key yields an empty array. Names are upper-cased and sorted so they compare
        /// with the upper-case literals, whatever case they were stored in.
        /// </summary>
        private static IEnumerable<string> Categories(Type type)
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + type.GUID.ToString("B") + "\\Implemented Categories"))
                return key == null ? new string[0] : key.GetSubKeyNames().Select(s => s.ToUpperInvariant()).OrderBy(s => s).ToArray();
        }
    }
}
