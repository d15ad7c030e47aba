/*
 * Wraps a gView feature so that ArcObjects code can use it as a geodatabase feature. The
 * constructor converts the gView shape into an ArcObjects geometry once, while attribute reads and
 * writes go by field name through the wrapped gView feature. Edits from attribute writes, splits,
 * moves, rotations and deletions all end in Store, which queues the feature in its class's
 * EditFeatureCache and, when an invalid area has been assigned, adds the current shape to it so
 * the display can refresh. Get_gViewFeature converts the edited state back into a new gView
 * feature. Change tracking, comparison and row event members are stubs that return null or false
 * or do nothing.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;
using gView;
using gView.Framework.SpatialAlgorithms;

namespace gView.ArcGis.Geodatabase
{
    [Guid("AE26E243-00E3-4C8C-B97D-48FBA29B3FD6")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class gvFeature : IFeature, IObject, IFeatureDraw, IFeatureEdit2, IFeatureEdit, IRowEdit, IFeatureBuffer, IRowChanges, IFeatureChanges, IRowCompare, IRowEvents, IFeatureEvents, ESRI.ArcGIS.esriSystem.IClassID, IFeatureSimplify, IFeatureProject, IValidate, IRowSubtypes, IRelatedObjectEvents, TopologyGraph, ITopologyGraphEvents_Event, TopologyErrorFeature, CoverageAnnotationFeature, Row, ESRI.ArcGIS.Geodatabase.Object, Feature, AttributedRelationship, SimpleJunctionFeature, SimpleEdgeFeature, ComplexEdgeFeature, ComplexJunctionFeature, RelQueryRow, IRow, RowBuffer, IRowBuffer, ESRI.ArcGIS.Geometry.GeometryEnvironment, ESRI.ArcGIS.esriSystem.ISupportErrorInfo
    {
        /// <summary>
        /// Owning class; it supplies the spatial reference, shape type, edit cache and COM identity
        /// used throughout.
        /// </summary>
        private gvFeatureClass _fClass;
        /// <summary>
        /// ArcObjects copy of the shape, built in the constructor; Draw and Project reproject it in
        /// place through the ref argument, so its spatial reference can change after drawing.
        /// </summary>
        private IGeometry _geom;
        /// <summary>
        /// Wrapped gView feature that holds the attribute values by name; when it is null,
        /// get_Value returns null and set_Value does nothing.
        /// </summary>
        private gView.Framework.Data.IFeature _feature;
        /// <summary>
        /// ArcObjects field list whose indexes get_Value and set_Value turn into field names for
        /// the wrapped feature.
        /// </summary>
        private IFields _fields;
        /// <summary>
        /// Set by DeleteSet before Store, so whatever reads the edit cache can tell a deletion from
        /// an update.
        /// </summary>
        private bool _deleted = false;
        /// <summary>
        /// Null until the InvalidArea getter creates it or the setter assigns it; while null, Store
        /// and the split methods skip adding geometry for redraw.
        /// </summary>
        private IInvalidArea _ia = null;
        /// <summary>
        /// Subtype code held only in memory; starts at 0 and is not written to any field.
        /// </summary>
        private int _subtypeCode = 0;
        /// <summary>
        /// Convenience constructor that gives each feature its own new
        /// RecyclingGeometryCache(false) for the shape conversion.
        /// </summary>
        public gvFeature(gvFeatureClass fClass, IFields fields, gView.Framework.Data.IFeature feat) :
            this(fClass, fields, feat, new RecyclingGeometryCache(false))
        { }
        public gvFeature(gvFeatureClass fClass, IFields fields, gView.Framework.Data.IFeature feat, RecyclingGeometryCache rgc)
        {
            _fClass = fClass;
            _feature = feat;
            // A null feature, or one whose OID is zero or negative, gets a synthetic OID from the
            // shared counter; the pre-increment means the first one is the starting value plus
            // one. Any positive OID, such as 42, is kept as it is.
            _oid = (feat == null || feat.OID <= 0) ? ++_oidCounter : feat.OID;
            _fields = fields;

            // Any exception from the conversion or from setting the spatial reference is caught,
            // so a bad shape leaves the feature with a null or partly prepared geometry rather
            // than failing construction.
            try
            {
                if (feat != null)
                {
                    _geom = Proxy.From_gView(feat.Shape, rgc);
                    // Converted shapes carry no spatial reference of their own, so the class's
                    // reference is attached here; Split does the same for its new shapes.
                    _geom.SpatialReference = _fClass.SpatialReference;
                }
            }
            catch { }
        }

        #region IFeature Member

        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }
        /// <summary>
        /// Adds a new field value when the wrapped feature has no field by that name, and otherwise
        /// overwrites the existing value.
        /// </summary>
        public void SetAttribute(string name, object val)
        {
            if (_feature.FindField(name) == null)
            {
                _feature.Fields.Add(new gView.Framework.Data.FieldValue(name, val));
            }
            else
            {
                _feature[name] = val;
            }
        }

        /// <summary>
        /// Static counter shared by every instance, used only for features that arrive without a
        /// positive OID.
        /// </summary>
        private static int _oidCounter = 268435456;
        private int _oid = -1;

        #endregion


        /// <summary>
        /// Builds a separate gView feature from the current state: field values are copied one by
        /// one into a new Feature, and the shape is projected into the class spatial reference and
        /// converted back.
        /// </summary>
        public gView.Framework.Data.IFeature Get_gViewFeature()
        {
            gView.Framework.Data.Feature feat = new gView.Framework.Data.Feature();
            foreach (gView.Framework.Data.FieldValue fv in _feature.Fields)
            {
                feat.Fields.Add(new gView.Framework.Data.FieldValue(fv.Name, fv.Value));
            }
            IGeometry geom = this.Shape;
            Helper.ProjectGeometry(ref geom, _fClass.SpatialReference, true);
            feat.Shape = Proxy.To_gView(geom);
            // Takes the wrapped feature's OID, not _oid, so a synthetic OID given in the
            // constructor is not carried over.
            feat.OID = _feature.OID;

            return feat;
        }
        #region IFeature Member

        public ESRI.ArcGIS.Geodatabase.IObjectClass Class
        {
            get { return _fClass; }
        }

        public void Delete()
        {

        }

        public ESRI.ArcGIS.Geometry.IEnvelope Extent
        {
            get { return _geom.Envelope; }
        }

        public ESRI.ArcGIS.Geodatabase.esriFeatureType FeatureType
        {
            get { return _fClass.FeatureType; }
        }

        public ESRI.ArcGIS.Geodatabase.IFields Fields
        {
            get { return _fields; }
        }

        public bool HasOID
        {
            get { return true; }
        }

        public int OID
        {
            get { return _oid; }
        }

        public ESRI.ArcGIS.Geometry.IGeometry Shape
        {
            get { return _geom; }
            set { _geom = value; }
        }
        /// <summary>
        /// Returns an independent copy through IClone, so callers can change it without affecting
        /// this feature's shape.
        /// </summary>
        public IGeometry ShapeCopy
        {
            get
            {
                if (_geom == null) return null;

                ESRI.ArcGIS.esriSystem.IClone clone = (ESRI.ArcGIS.esriSystem.IClone)_geom;
                return (IGeometry)clone.Clone();
            }   
        }

        /// <summary>
        /// Every edit path ends here. The feature is added to the class edit cache, and the current
        /// shape is added to the invalid area if one has been assigned.
        /// </summary>
        public void Store()
        {
            if (_fClass != null)
                _fClass.EditFeatureCache.Add(this);

            if (_ia != null)
            {
                _ia.Add(_geom);
            }
        }

        public ESRI.ArcGIS.Geodatabase.ITable Table
        {
            get { return _fClass; }
        }

        #endregion

        #region IRow Member

        public object get_Value(int Index)
        {
            if (_feature == null) return null;

            IField field = _fields.get_Field(Index);
            // An OID-typed field answers with _oid, which may be synthetic, rather than with the
            // wrapped feature's stored value.
            if (field.Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeOID)
                return _oid;

            if (field != null)
                return _feature[field.Name];

            // Reached only when the field lookup returns null; the caller gets a plain object
            // rather than null.
            return new object();
        }

        public void set_Value(int Index, object Value)
        {
            if (_feature == null) return;

            IField field = _fields.get_Field(Index);
            if (field != null)
            {
                _feature[field.Name] = Value;
                // Every single value write calls Store, so setting several fields queues this
                // feature once per write.
                Store();
            }
        }

        #endregion

        #region IFeatureDraw Member

        public void Draw(ESRI.ArcGIS.esriSystem.esriDrawPhase drawPhase, ESRI.ArcGIS.Display.IDisplay Display, ESRI.ArcGIS.Display.ISymbol Symbol, bool symbolInstalled, ESRI.ArcGIS.Geometry.IGeometry Geometry, ESRI.ArcGIS.Geodatabase.esriDrawStyle DrawStyle)
        {
            if (_geom == null) return;

            Display.SetSymbol(Symbol);
            // Reprojects the stored geometry itself into the display's reference before drawing,
            // so later reads of Shape see the display projection.
            Helper.ProjectGeometry(ref _geom, Display.DisplayTransformation.SpatialReference, false);

            // The draw call is chosen from the class shape type, not from the geometry's runtime
            // type; other shape types draw nothing.
            switch (_fClass.ShapeType)
            {
                case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline:
                case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryLine:
                    Display.DrawPolyline(_geom);
                    break;
                case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolygon:
                    Display.DrawPolygon(_geom);
                    break;
                case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPoint:
                    Display.DrawPoint(_geom);
                    break;
                case ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryMultipoint:
                    Display.DrawMultipoint(_geom);
                    break;
            }
        }

        public IInvalidArea InvalidArea
        {
            // Each read creates the invalid area if needed, adds either the whole display bounds
            // or just this shape, and invalidates all screen caches. Failures while invalidating
            // are ignored.
            get
            {
                if (_ia == null)
                    _ia = new ESRI.ArcGIS.Carto.InvalidAreaClass();

                if (_ia.Display != null)
                {
                    _ia.Add(_ia.Display.DisplayTransformation.Bounds);
                }
                else
                {
                    _ia.Add(_geom);
                }
                try
                {
                    _ia.Invalidate((short)ESRI.ArcGIS.Display.esriScreenCache.esriAllScreenCaches);
                }
                catch { }

                return _ia;
            }

            // Assigning an area immediately adds this shape to it and invalidates it; the new area
            // is also the one Store adds to later.
            set
            {
                _ia = value;
                _ia.Add(_geom);
                _ia.Invalidate((short)ESRI.ArcGIS.Display.esriScreenCache.esriAllScreenCaches);
            }
        }

        #endregion

        #region IFeatureEdit Member

        public ESRI.ArcGIS.Display.IDisplayFeedback BeginMoveSet(ESRI.ArcGIS.esriSystem.ISet features, ESRI.ArcGIS.Geometry.IPoint Start)
        {
            return null;
        }

        /// <summary>
        /// Only gvFeature rows are marked deleted and stored; other rows are skipped. The set is
        /// emptied afterwards whatever its contents were.
        /// </summary>
        public void DeleteSet(ESRI.ArcGIS.esriSystem.ISet Rows)
        {
            if (Rows != null)
            {
                Rows.Reset();
                IRow r;
                while ((r = (IRow)Rows.Next()) != null)
                {
                    if (r is gvFeature)
                    {
                        ((gvFeature)r).Deleted = true;
                        ((gvFeature)r).Store();
                    }
                }
                Rows.RemoveAll();
            }
        }

        /// <summary>
        /// Each shape is moved in place through ITransform2D and then stored; shapes without that
        /// interface are left unmoved.
        /// </summary>
        public void MoveSet(ESRI.ArcGIS.esriSystem.ISet features, ESRI.ArcGIS.Geometry.ILine MoveVector)
        {
            if (features != null)
            {
                features.Reset();
                IFeature f;
                while ((f = (IFeature)features.Next()) != null)
                {
                    if (f.Shape is ITransform2D)
                    {
                        ((ITransform2D)f.Shape).MoveVector(MoveVector);
                        f.Store();
                    }
                }
            }
        }

        /// <summary>
        /// Rotates each shape in place about Origin by Angle and stores it; shapes without
        /// ITransform2D are left unrotated.
        /// </summary>
        public void RotateSet(ESRI.ArcGIS.esriSystem.ISet features, ESRI.ArcGIS.Geometry.IPoint Origin, double Angle)
        {
            if (features != null)
            {
                features.Reset();
                IFeature f;
                while ((f = (IFeature)features.Next()) != null)
                {
                    if (f.Shape is ITransform2D)
                    {
                        ((ITransform2D)f.Shape).Rotate(Origin, Angle);
                        f.Store();
                    }
                }
            }
        }

        /// <summary>
        /// This only handles a point cutting a polyline; any other pairing throws
        /// ArgumentException. The station is the point's distance along the line.
        /// </summary>
        public ESRI.ArcGIS.esriSystem.ISet Split(ESRI.ArcGIS.Geometry.IGeometry Point)
        {
            if (Point is IPoint && _geom is IPolyline)
            {
                gView.Framework.Geometry.IPoint p =
                    Proxy.To_gView(Point) as gView.Framework.Geometry.IPoint;

                gView.Framework.Geometry.IPolyline line =
                    Proxy.To_gView(_geom) as gView.Framework.Geometry.IPolyline;

                double dist, station;
                // Finds the point on the line nearest to the given point and its station. For a
                // 100-unit line with the nearest point 40 units along, station is 40, so line1
                // covers 0 to 40 and line2 covers 40 to the end.
                gView.Framework.Geometry.IPoint p2 = Algorithm.Point2PolylineDistance(line, p, out dist, out station);
                if (p2 == null)
                    throw new Exception("Can't split with this point!");

                // The old full geometry is added for redraw before the shape is replaced by the
                // shorter first piece.
                if (_ia != null)
                {
                    _ia.Add(_geom);
                }

                gView.Framework.Geometry.IPolyline line1 = Algorithm.PolylineSplit(line, 0, station);
                // Using double.MaxValue as the end station takes the second piece to the end of
                // the line, whatever its length.
                gView.Framework.Geometry.IPolyline line2 = Algorithm.PolylineSplit(line, station, double.MaxValue);

                gvFeature fNew = (gvFeature)_fClass.CreateFeature();
                for (int f = 0; f < _fields.FieldCount; f++)
                {
                    IField field = _fields.get_Field(f);
                    if (field == null)
                        continue;
                    // OID and geometry fields are not copied, so the new feature keeps its own OID
                    // and receives line2 as its shape.
                    if (field.Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeOID ||
                        field.Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeGeometry)
                        continue;

                    fNew.set_Value(f, this.get_Value(f));
                }
                this.Shape = Proxy.From_gView(line1, new RecyclingGeometryCache(false));
                fNew.Shape = Proxy.From_gView(line2, new RecyclingGeometryCache(false));
                // Both shapes take the class spatial reference, as in the constructor.
                this.Shape.SpatialReference = fNew.Shape.SpatialReference = _fClass.SpatialReference;

                this.Store();
                fNew.Store();

                ESRI.ArcGIS.esriSystem.ISet set1 = new ESRI.ArcGIS.esriSystem.SetClass();
                set1.Add(this);
                set1.Add(fNew);
                return set1;

            }
            throw new ArgumentException("Can't split feature!");
        }

        /// <summary>
        /// Copies values by field name from baseFeature into this feature, skipping OID and
        /// geometry fields and names this feature does not have; each copied value triggers Store
        /// through set_Value.
        /// </summary>
        public void SplitAttributes(IFeature baseFeature)
        {
            for (int f = 0; f < baseFeature.Fields.FieldCount; f++)
            {
                IField field = baseFeature.Fields.get_Field(f);
                if (field == null)
                    continue;
                if (field.Type == esriFieldType.esriFieldTypeOID ||
                    field.Type == esriFieldType.esriFieldTypeGeometry)
                    continue;

                int index = _fields.FindField(field.Name);
                if (index < 0)
                    continue;

                this.set_Value(index, baseFeature.get_Value(f));
            }
        }

        public ESRI.ArcGIS.esriSystem.ISet SplitWithUpdate(ESRI.ArcGIS.Geometry.IGeometry Geometry)
        {
            // The cutting geometry is projected into this feature's reference first, so the cut
            // and the point test compare like coordinates.
            Helper.ProjectGeometry(ref Geometry, _geom.SpatialReference, true);

            if (_geom is IPolyline && Geometry is IPoint)
            {
                return Split(Geometry);
            }

            ESRI.ArcGIS.esriSystem.ISet set = new ESRI.ArcGIS.esriSystem.SetClass();

            if (_geom is ITopologicalOperator4 && Geometry is IPolyline)
            {
                ITopologicalOperator4 cutGeom = (ITopologicalOperator4)_geom;
                // Simplify is required before Cut2, so the shape is made topologically valid in
                // place first.
                cutGeom.Simplify();

                IGeometryCollection cutGeometryColl = cutGeom.Cut2((IPolyline)Geometry);

                if (_ia != null)
                {
                    _ia.Add(_geom);
                }

                for (int pc = 0; pc < cutGeometryColl.GeometryCount; pc++)
                {
                    // The first piece stays on this feature, which keeps its OID; each further
                    // piece becomes a new feature with copied attributes.
                    if (pc == 0)
                    {
                        this.Shape = cutGeometryColl.get_Geometry(pc);
                        this.Store();
                        set.Add(this);
                    }
                    else
                    {
                        gvFeature feat2 = (gvFeature)this._fClass.CreateFeature();

                        #region copy attributes
                        for (int i = 0; i < _fields.FieldCount; i++)
                        {
                            IField field = _fields.get_Field(i);
                            if (field == null)
                                continue;
                            if (field.Type == esriFieldType.esriFieldTypeOID ||
                                field.Type == esriFieldType.esriFieldTypeGeometry)
                                continue;

                            feat2.set_Value(i, this.get_Value(i));
                        }
                        #endregion

                        feat2.Shape = cutGeometryColl.get_Geometry(pc);
                        feat2.Store();
                        set.Add(feat2);
                    }
                }
               
            }
            else
            {
                // Any other pairing of shape and cutter returns a set holding just this feature,
                // unchanged.
                set.Add(this);
            }

            return set;
        }

        #endregion

        #region IFeatureEdit2 Member

        /// <summary>
        /// No original shape is kept, so edit tools always see null here and ShapeChanged as false.
        /// </summary>
        public IGeometry OriginalShape => null;

        public bool ShapeChanged => false;

        #endregion

        #region IRowChanges Member

        public object get_OriginalValue(int Index)
        {
            return null;
        }

        public bool get_ValueChanged(int Index)
        {
            return false;
        }

        #endregion

        #region IRowCompare Member

        /// <summary>
        /// Always reports rows as unequal, even when compared with itself.
        /// </summary>
        public bool get_IsEqual(IRow pOtherRow)
        {
            return false;
        }

        #endregion

        #region IRowEdit Member

        public void InitShape()
        {
        }

        #endregion

        #region IFeatureEvents Member

        public void OnMerge()
        {
        }

        public void OnSplit()
        {
        }

        #endregion

        #region IRowEvents Member

        public void OnChanged()
        {
        }

        public void OnDelete()
        {
        }

        public void OnInitialize()
        {
        }

        public void OnNew()
        {
        }

        public void OnValidate()
        {
        }

        #endregion

        /// <summary>
        /// COM identity is taken from the owning feature class rather than from this feature.
        /// </summary>
        public Guid GetCLSID()
        {
            return this._fClass.GetCLSID();
        }

        public string GetProgID()
        {
            return this._fClass.GetProgID();
        }

        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
            this._fClass.InterfaceSupportsErrorInfo(ref riid);
        }

        /// <summary>
        /// Simplifies only the geometry passed in, and only when it supports ITopologicalOperator;
        /// this feature's own shape is not touched.
        /// </summary>
        public void SimplifyGeometry(IGeometry Geometry)
        {
            if (Geometry is ITopologicalOperator)
                ((ITopologicalOperator)Geometry).Simplify();
        }

        /// <summary>
        /// Reprojects the stored shape in place; unlike Split, nothing is stored or invalidated.
        /// </summary>
        public void Project(ISpatialReference outputSR)
        {
            Helper.ProjectGeometry(ref _geom, outputSR, false);
        }

        [DebuggerStepThrough]
        public void InitDefaultValues()
        {
            // Not Implemented
        }

        #region IRowSubtypes Member

        public int SubtypeCode
        {
            get
            {
                return _subtypeCode;
            }
            set
            {
                _subtypeCode = value;
            }
        }

        #endregion

        #region TopologyGraph Members

        public event ITopologyGraphEvents_OnTopologyGraphModifiedEventHandler OnTopologyGraphModified;

        #endregion
    }
}
