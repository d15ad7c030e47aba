/*
 * Pins down the rules the jobs depend on. It covers how GeoJSON values map to field types and crs
 * names to spatial references, and what counts and cursors return at their ends. It also covers
 * how selection sets edit and combine their id lists, and how insert and edit cursors number and
 * filter features. The remaining tests cover splits, unsaved sessions, and how the command, the
 * default geometry dialog and the layers option treat edge input. Each test opens its own folder
 * from Fixture, so edits made in one never reach another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using gView.ArcGis.Geodatabase.UI;
using Xunit;

namespace gView.ArcGis.Geodatabase.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Fields come out as FID and SHAPE, then the properties: text gives String, 1 gives
        /// Integer, 2.5 gives Double, and true also gives Integer. The crs EPSG:31256 becomes
        /// factory code 31256, and each shape shares the class's reference object. "lines" has no
        /// crs and gets an unknown coordinate system. Rewriting the code in the file to 4326 makes
        /// the reference geographic, and a newly created feature's shape shares that too.
        /// </summary>
        [Fact]
        public void Class_MapsFieldTypesAndSpatialReferences()
        {
            IFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("points", "lines"));
            IFeatureClass points = workspace.OpenFeatureClass("points");
            IFields fields = points.Fields;

            Assert.Equal(
                new[] { esriFieldType.esriFieldTypeOID, esriFieldType.esriFieldTypeGeometry, esriFieldType.esriFieldTypeString, esriFieldType.esriFieldTypeInteger, esriFieldType.esriFieldTypeDouble, esriFieldType.esriFieldTypeInteger },
                new[] { "FID", "SHAPE", "NAME", "FLOORS", "HEIGHT", "OPEN" }.Select(n => fields.get_Field(fields.FindField(n)).Type).ToArray());
            Assert.Equal(31256, ((IGeoDataset)points).SpatialReference.FactoryCode);
            Assert.Same(((IGeoDataset)points).SpatialReference, points.GetFeature(1).Shape.SpatialReference);
            Assert.IsType<UnknownCoordinateSystemClass>(((IGeoDataset)workspace.OpenFeatureClass("lines")).SpatialReference);

            string folder = Fixture.Folder("points"), file = Path.Combine(folder, "points.geojson");
            File.WriteAllText(file, File.ReadAllText(file).Replace("31256", "4326"));
            IFeatureClass geographic = Fixture.Open(folder).OpenFeatureClass("points");
            Assert.Equal(4326, Assert.IsAssignableFrom<IGeographicCoordinateSystem>(((IGeoDataset)geographic).SpatialReference).FactoryCode);
            Assert.Same(((IGeoDataset)geographic).SpatialReference, geographic.CreateFeature().Shape.SpatialReference);
        }

        /// <summary>
        /// The created feature is never stored. Without a filter the count is the 3 stored
        /// features. With FLOORS &gt;= 2 it is also 3: stored features 2 and 3 plus the new one at
        /// 9.
        /// </summary>
        [Fact]
        public void FeatureCount_CountsTheStoreWithoutFilterAndTheMatchesWithOne()
        {
            gvFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("points"));
            IFeatureClass points = workspace.OpenFeatureClass("points");
            workspace.StartEditing(false);
            IFeature created = points.CreateFeature();
            created.set_Value(points.FindField("FLOORS"), 9);

            Assert.Equal(3, points.FeatureCount(null));
            Assert.Equal(3, points.FeatureCount(Fixture.Where("FLOORS >= 2")));
        }

        /// <summary>
        /// After the single match for FLOORS = 1, the cursor gives null and keeps giving null on
        /// later calls. The relationship enumeration ends at once. Opening a third cursor and
        /// running Select between reads leaves the second cursor at 2 and the third at 1, so each
        /// cursor keeps its own position.
        /// </summary>
        [Fact]
        public void Cursors_EndWithNullAndAnotherSearchOrSelectLeavesAnOpenCursorReadable()
        {
            IFeatureClass points = Fixture.Class("points");
            IFeatureCursor first = points.Search(Fixture.Where("FLOORS = 1"), false);
            first.NextFeature();

            Assert.Null(first.NextFeature());
            Assert.Null(first.NextFeature());
            Assert.Null(((gvFeatureClass)points).get_RelationshipClasses(esriRelRole.esriRelRoleAny).Next());
            IFeatureCursor second = points.Search(null, false);
            Assert.Equal(1, second.NextFeature().OID);
            IFeatureCursor third = points.Search(null, false);
            points.Select(Fixture.Where("FLOORS > 1"), esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionNormal, null);
            Assert.Equal(2, second.NextFeature().OID);
            Assert.Equal(1, third.NextFeature().OID);
        }

        /// <summary>
        /// Add accepts 7 even though no feature 7 exists. AddList(3, ref ids[0]) reads three ints
        /// from the referenced element onward and appends 1, 2, 2, keeping the duplicate.
        /// RemoveList(1, ref ids[1]) takes away only one 2. For {1,2} and {2,3}, the four
        /// operations give {2}, {1,2,3}, {1} and {1,3}.
        /// </summary>
        [Fact]
        public void SelectionSet_AddListAppendsRemoveListTakesOneInstanceCombineAppliesTheSetOperation()
        {
            IFeatureClass points = Fixture.Class("points");
            gvSelectionSet set = new gvSelectionSet((gvFeatureClass)points);
            set.Add(7);
            int[] ids = { 1, 2, 2 };
            set.AddList(3, ref ids[0]);
            Assert.Equal(new[] { 7, 1, 2, 2 }, set.oids);
            set.RemoveList(1, ref ids[1]);
            Assert.Equal(new[] { 7, 1, 2 }, set.oids);

            Assert.Equal(new[] { 2 }, Combine(new[] { 1, 2 }, new[] { 2, 3 }, esriSetOperation.esriSetIntersection, points));
            Assert.Equal(new[] { 1, 2, 3 }, Combine(new[] { 1, 2 }, new[] { 2, 3 }, esriSetOperation.esriSetUnion, points));
            Assert.Equal(new[] { 1 }, Combine(new[] { 1, 2 }, new[] { 2, 3 }, esriSetOperation.esriSetDifference, points));
            Assert.Equal(new[] { 1, 3 }, Combine(new[] { 1, 2 }, new[] { 2, 3 }, esriSetOperation.esriSetSymDifference, points));
        }

        /// <summary>
        /// Fills the public oids lists directly. Combine must write into set and hand back that
        /// same object as result, so the returned list is set's own.
        /// </summary>
        private static List<int> Combine(int[] ids, int[] otherIds, esriSetOperation operation, IFeatureClass fc)
        {
            gvSelectionSet set = new gvSelectionSet((gvFeatureClass)fc), other = new gvSelectionSet((gvFeatureClass)fc);
            set.oids.AddRange(ids);
            other.oids.AddRange(otherIds);
            ISelectionSet result;
            set.Combine(other, operation, out result);
            Assert.Same(set, result);
            return set.oids;
        }

        /// <summary>
        /// The first two inserts get ids 1000001 and 1000002. NextFeature on the insert cursor then
        /// hands back the inserted buffers in order, the first being the same object, and null
        /// after them. A buffer of a type the plug-in did not create raises ArgumentException.
        /// </summary>
        [Fact]
        public void InsertCursor_NumbersInsertsAndRejectsOtherBuffers()
        {
            IFeatureClass points = Fixture.Class("points");
            IFeatureCursor cursor = points.Insert(true);
            IFeatureBuffer buffer = points.CreateFeatureBuffer();

            Assert.Equal(1000001L, cursor.InsertFeature(buffer));
            Assert.Equal(1000002L, cursor.InsertFeature(points.CreateFeatureBuffer()));
            Assert.Same(buffer, cursor.NextFeature());
            cursor.NextFeature();
            Assert.Null(cursor.NextFeature());
            Assert.Throws<ArgumentException>(() => cursor.InsertFeature(new OtherBuffer()));
        }

        /// <summary>
        /// Serves only as a buffer of a foreign type; its members hold and do nothing.
        /// </summary>
        private class OtherBuffer : IFeatureBuffer
        {
            public IGeometry Shape { get; set; }
            public IFields Fields { get { return null; } }
            public object get_Value(int index) { return null; }
            public void set_Value(int index, object value) { }
        }

        /// <summary>
        /// Feature 1 is changed to (50,50) and "z" but not stored. The cached copy answers searches
        /// and hides its stored twin: NAME = 'a' finds nothing, and the box 0..10 finds only
        /// feature 2 at (5,5). Contains matches because the box holds the point, while Within fails
        /// because the box is not within the point.
        /// </summary>
        [Fact]
        public void EditCursor_FiltersCachedFeaturesAndHidesTheirStoredTwins()
        {
            gvFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("points"));
            IFeatureClass points = workspace.OpenFeatureClass("points");
            workspace.StartEditing(false);
            IFeature moved = points.GetFeature(1);
            moved.Shape = Fixture.Point(50, 50);
            moved.set_Value(points.FindField("NAME"), "z");

            Assert.Equal(new[] { 1 }, Fixture.OIDs(points.Search(Fixture.Where("NAME = 'z'"), false)));
            Assert.Empty(Fixture.OIDs(points.Search(Fixture.Where("NAME = 'a'"), false)));
            Assert.Equal(new[] { 2 }, Fixture.OIDs(points.Search(Fixture.Box(0, 0, 10, 10, esriSpatialRelEnum.esriSpatialRelIntersects), false)));
            Assert.Equal(new[] { 1 }, Fixture.OIDs(points.Search(Fixture.Box(40, 40, 60, 60, esriSpatialRelEnum.esriSpatialRelContains), false)));
            Assert.Empty(Fixture.OIDs(points.Search(Fixture.Box(40, 40, 60, 60, esriSpatialRelEnum.esriSpatialRelWithin), false)));
        }

        /// <summary>
        /// After Store on feature 2, a null filter yields the cached feature first, then the stored
        /// ones in file order with its twin skipped: 2, 1, 3. GetFeatures for id 2 yields it once.
        /// </summary>
        [Fact]
        public void EditCursor_NullFilterGivesTheCachedFeaturesWithTheRest()
        {
            gvFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("points"));
            IFeatureClass points = workspace.OpenFeatureClass("points");
            workspace.StartEditing(false);
            IFeature edited = points.GetFeature(2);
            edited.set_Value(points.FindField("NAME"), "B");
            edited.Store();

            List<IFeature> all = Fixture.All(points.Search(null, false));
            Assert.Equal(new[] { 2, 1, 3 }, all.Select(f => f.OID));
            Assert.Equal("B", all[0].get_Value(points.FindField("NAME")));
            Assert.Equal(new[] { 2 }, Fixture.OIDs(points.GetFeatures(new[] { 2 }, false)));
        }

        /// <summary>
        /// One DeleteSet, called through feature 1, removes all 3000 features a full search finds.
        /// The next full search must therefore pass over 3000 deleted features and return none.
        /// </summary>
        [Fact]
        public void EditCursor_SkipsALongRunOfDeletedFeaturesWithoutDeepening()
        {
            gvFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("many"));
            IFeatureClass many = workspace.OpenFeatureClass("many");
            workspace.StartEditing(false);
            ((IFeatureEdit)many.GetFeature(1)).DeleteSet(Fixture.Set(Fixture.All(many.Search(null, false)).ToArray()));

            // A small stack shows a reader that deepens with each skipped feature.
            List<IFeature> left = null;
            System.Threading.Thread reader = new System.Threading.Thread(() => left = Fixture.All(many.Search(null, false)), 256 * 1024);
            reader.Start();
            reader.Join();
            Assert.Empty(left);
        }

        /// <summary>
        /// The point (40,3) lies off the line from (0,0) to (100,0), and the cut falls at (40,0),
        /// giving spans 0..40 and 40..100. The cutter at x 5, running from y -1 to 11, crosses the
        /// 10 by 10 square, giving two halves 5 wide. The second part of each split keeps the
        /// attribute. Splitting a polygon with a point raises ArgumentException.
        /// </summary>
        [Fact]
        public void Split_CutsPolylineAtPointAndPolygonByLine()
        {
            gvFeatureWorkspace workspace = Fixture.Open(Fixture.Folder("lines", "areas"));
            workspace.StartEditing(false);
            IFeature line = workspace.OpenFeatureClass("lines").GetFeature(1);
            IFeature area = workspace.OpenFeatureClass("areas").GetFeature(1);
            IPolyline cutter = new PolylineClass();
            object missing = Type.Missing;
            ((IPointCollection)cutter).AddPoint(Fixture.Point(5, -1), ref missing, ref missing);
            ((IPointCollection)cutter).AddPoint(Fixture.Point(5, 11), ref missing, ref missing);

            ISet lines = ((IFeatureEdit)line).Split(Fixture.Point(40, 3));
            ISet areas = ((IFeatureEdit2)area).SplitWithUpdate(cutter);

            Assert.Equal(new[] { 0.0, 40.0, 40.0, 100.0 }, Features(lines).SelectMany(f => new[] { f.Shape.Envelope.XMin, f.Shape.Envelope.XMax }));
            Assert.Equal("r", Features(lines)[1].get_Value(line.Fields.FindField("ROAD")));
            Assert.Equal(new[] { 5.0, 5.0 }, Features(areas).Select(f => f.Shape.Envelope.XMax - f.Shape.Envelope.XMin));
            Assert.Equal("k", Features(areas)[1].get_Value(area.Fields.FindField("KIND")));
            Assert.Throws<ArgumentException>(() => ((IFeatureEdit)area).Split(Fixture.Point(1, 1)));
            Assert.All(Features(lines), f => Assert.Same(((IGeoDataset)workspace.OpenFeatureClass("lines")).SpatialReference, f.Shape.SpatialReference));
        }

        /// <summary>
        /// Resets first so reading starts at the first item, then casts each item to IFeature until
        /// Next gives null.
        /// </summary>
        private static List<IFeature> Features(ISet set)
        {
            List<IFeature> features = new List<IFeature>();
            set.Reset();
            for (object item = set.Next(); item != null; item = set.Next())
                features.Add((IFeature)item);
            return features;
        }

        /// <summary>
        /// StopEditing(false) leaves the file text exactly as before. The next session no longer
        /// sees the renamed feature 2 or the stored new feature, so the cache is not carried over.
        /// </summary>
        [Fact]
        public void StopEditingWithoutSave_LeavesTheFilesAndDropsTheCache()
        {
            string folder = Fixture.Folder("points");
            string before = File.ReadAllText(Path.Combine(folder, "points.geojson"));
            gvFeatureWorkspace workspace = Fixture.Open(folder);
            IFeatureClass points = workspace.OpenFeatureClass("points");
            workspace.StartEditing(false);
            points.GetFeature(2).set_Value(points.FindField("NAME"), "B");
            points.CreateFeature().Store();

            workspace.StopEditing(false);
            workspace.StartEditing(false);

            Assert.Equal(before, File.ReadAllText(Path.Combine(folder, "points.geojson")));
            Assert.Equal("b", points.GetFeature(2).get_Value(points.FindField("NAME")));
            Assert.Equal(3, Fixture.All(points.Search(new QueryFilterClass(), false)).Count);
        }

        /// <summary>
        /// OnCreate with a plain object as hook leaves the command disabled. Calling it again on
        /// the same command with an application enables it, and an empty console line then adds no
        /// layer.
        /// </summary>
        [Fact]
        public void AddCommand_DisabledForOtherHookAndEmptyLineAddsNothing()
        {
            AddFeatureDatabaseCmd command = new AddFeatureDatabaseCmd();
            command.OnCreate(new object());
            Assert.False(command.Enabled);

            ApplicationClass app = new ApplicationClass();
            command.OnCreate(app);
            Console.SetIn(new StringReader(Environment.NewLine));
            command.OnClick();
            Assert.True(command.Enabled);
            Assert.Equal(0, app.FocusMap.LayerCount);
        }

        /// <summary>
        /// The multipolygon class starts with ShapeType Any. Show is needed because WinForms
        /// Button.PerformClick raises Click only when the button can be selected, which requires it
        /// to be visible. Cancel after picking item 2 leaves Any, while OK with the dialog's
        /// initial choice sets Polygon.
        /// </summary>
        [Fact]
        public void DefaultGeometryDialog_OkSetsTheTypeCancelLeavesIt()
        {
            gvFeatureClass parcels = (gvFeatureClass)Fixture.Class("parcels");

            using (FormSetDefaultGeometryType dialog = new FormSetDefaultGeometryType(parcels))
            {
                dialog.Show();
                dialog.cmbGeometryType.SelectedIndex = 2;
                dialog.btnCancel.PerformClick();
            }
            Assert.Equal(esriGeometryType.esriGeometryAny, parcels.ShapeType);
            using (FormSetDefaultGeometryType dialog = new FormSetDefaultGeometryType(parcels))
            {
                dialog.Show();
                dialog.btnOK.PerformClick();
            }
            Assert.Equal(esriGeometryType.esriGeometryPolygon, parcels.ShapeType);
        }

        /// <summary>
        /// The layers option "points;areas" limits Subsets to those two, although lines.geojson is
        /// in the folder. A folder that does not exist makes Open throw NullReferenceException.
        /// </summary>
        [Fact]
        public void Connection_LayersLimitSubsetsAndMissingFolderFails()
        {
            string folder = Fixture.Folder("points", "lines", "areas");
            IFeatureClass points = Fixture.Open(folder, "points;areas").OpenFeatureClass("points");

            Assert.Equal(new[] { "areas", "points" }, JobTests.Names(points.FeatureDataset.Subsets));
            Assert.Throws<NullReferenceException>(() => Fixture.Open(Path.Combine(folder, "missing")));
        }
    }
}
