/*
 * Translates query filters and geometries between the host's geodatabase interfaces and the gView
 * framework, in both directions. A host filter becomes a gView spatial filter when it carries a
 * geometry, and a plain gView filter otherwise; its where clause and sub fields are carried over
 * in both cases. gView geometries become host geometries built from a RecyclingGeometryCache,
 * which From_gView resets at the start of every call with a non-null geometry. Host geometries
 * become newly built gView ones. Points, multipoints, polylines, polygons and envelopes are
 * handled, only X and Y of each vertex are copied, and any other geometry kind gives null.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace gView.ArcGis.Geodatabase
{
    /// <summary>
    /// Converts filters and geometries between the host's objects and the gView framework.
    /// </summary>
    internal static class Proxy
    {
        public static gView.Framework.Data.IQueryFilter To_gView(gvFeatureClass fClass, IQueryFilter filter)
        {
            // A null host filter gives null rather than an empty framework filter, so "no filter"
            // passes through unchanged.
            if (filter == null) return null;

            gView.Framework.Data.QueryFilter gvFilter;
            ISpatialFilter spatialFilter = filter as ISpatialFilter;
            // A spatial filter whose Geometry is null is handled as a plain attribute query, and
            // its SpatialRel is then ignored.
            if (spatialFilter != null && spatialFilter.Geometry != null)
            {
                gView.Framework.Data.SpatialFilter gvSpatialFilter = new gView.Framework.Data.SpatialFilter();
                gvSpatialFilter.Geometry = To_gView(spatialFilter.Geometry);
                // Only three relations get their own case; every other value, including Intersects
                // itself, Crosses, Touches and Undefined, becomes Intersects.
                switch (spatialFilter.SpatialRel)
                {
                    case esriSpatialRelEnum.esriSpatialRelEnvelopeIntersects:
                        gvSpatialFilter.SpatialRelation = gView.Framework.Data.spatialRelation.SpatialRelationEnvelopeIntersects;
                        break;
                    case esriSpatialRelEnum.esriSpatialRelContains:
                        gvSpatialFilter.SpatialRelation = gView.Framework.Data.spatialRelation.SpatialRelationContains;
                        break;
                    case esriSpatialRelEnum.esriSpatialRelWithin:
                        gvSpatialFilter.SpatialRelation = gView.Framework.Data.spatialRelation.SpatialRelationWithin;
                        break;
                    default:
                        gvSpatialFilter.SpatialRelation = gView.Framework.Data.spatialRelation.SpatialRelationIntersects;
                        break;
                }
                gvFilter = gvSpatialFilter;
            }
            else
            {
                gvFilter = new gView.Framework.Data.QueryFilter();
            }

            // The where clause is copied as is. For sub fields "OBJECTID, NAME", the fields
            // "OBJECTID" and "NAME" are added; the usual "*" is added as a single field named "*".
            gvFilter.WhereClause = filter.WhereClause;
            // The host separates sub fields with commas, the framework with spaces.
            foreach (string field in filter.SubFields.Split(','))
                gvFilter.AddField(field.Trim());

            return gvFilter;
        }

        /// <summary>
        /// Builds the host geometry from the cache's recycled objects; the cache is reset first.
        /// </summary>
        public static IGeometry From_gView(gView.Framework.Geometry.IGeometry geometry, RecyclingGeometryCache rgc)
        {
            // This check comes before Reset, so a null geometry leaves the cache as it was.
            if (geometry == null) return null;
            rgc.Reset();
            // Passing Type.Missing as the before and after arguments makes AddGeometry and
            // AddPoint append at the end, which keeps the gView order of parts and vertices.
            object missing = Type.Missing;

            if (geometry is gView.Framework.Geometry.IPoint)
            {
                gView.Framework.Geometry.IPoint point = (gView.Framework.Geometry.IPoint)geometry;
                return rgc.Point(point.X, point.Y);
            }
            if (geometry is gView.Framework.Geometry.IMultiPoint)
            {
                // Points, paths, rings, polylines and polygons are taken from the cache, but the
                // multipoint (and the envelope below) is a new object; only the multipoint's
                // points come from the cache.
                MultipointClass multipoint = new MultipointClass();
                AddPoints(multipoint, (gView.Framework.Geometry.IMultiPoint)geometry, rgc);
                return multipoint;
            }
            if (geometry is gView.Framework.Geometry.IPolyline)
            {
                gView.Framework.Geometry.IPolyline gvPolyline = (gView.Framework.Geometry.IPolyline)geometry;
                IPolyline polyline = rgc.Polyline;
                for (int i = 0; i < gvPolyline.PathCount; i++)
                {
                    // Each path is taken from the cache and filled with its vertices before it is
                    // added to the polyline.
                    IPath path = rgc.Path;
                    AddPoints((IPointCollection)path, gvPolyline[i], rgc);
                    ((IGeometryCollection)polyline).AddGeometry(path, ref missing, ref missing);
                }
                return polyline;
            }
            if (geometry is gView.Framework.Geometry.IPolygon)
            {
                gView.Framework.Geometry.IPolygon gvPolygon = (gView.Framework.Geometry.IPolygon)geometry;
                IPolygon polygon = rgc.Polygon;
                for (int i = 0; i < gvPolygon.RingCount; i++)
                {
                    IRing ring = rgc.Ring;
                    AddPoints((IPointCollection)ring, gvPolygon[i], rgc);
                    ((IGeometryCollection)polygon).AddGeometry(ring, ref missing, ref missing);
                }
                return polygon;
            }
            if (geometry is gView.Framework.Geometry.IEnvelope)
            {
                gView.Framework.Geometry.IEnvelope gvEnvelope = (gView.Framework.Geometry.IEnvelope)geometry;
                IEnvelope envelope = new EnvelopeClass();
                envelope.XMin = gvEnvelope.minx;
                envelope.YMin = gvEnvelope.miny;
                envelope.XMax = gvEnvelope.maxx;
                envelope.YMax = gvEnvelope.maxy;
                return envelope;
            }
            return null;
        }

        /// <summary>
        /// Takes one cache point per vertex, so a path of n vertices draws n points from the cache
        /// after the Reset in From_gView.
        /// </summary>
        private static void AddPoints(IPointCollection points, gView.Framework.Geometry.IPointCollection gvPoints, RecyclingGeometryCache rgc)
        {
            object missing = Type.Missing;
            for (int i = 0; i < gvPoints.PointCount; i++)
                points.AddPoint(rgc.Point(gvPoints[i].X, gvPoints[i].Y), ref missing, ref missing);
        }

        /// <summary>
        /// Builds every object new, so the result shares nothing with the host geometry. For
        /// example, a host polyline with two paths of 3 and 4 points gives a gView polyline with
        /// two paths of 3 and 4 points.
        /// </summary>
        public static gView.Framework.Geometry.IGeometry To_gView(IGeometry geometry)
        {
            if (geometry == null) return null;

            if (geometry is IPoint)
                return new gView.Framework.Geometry.Point(((IPoint)geometry).X, ((IPoint)geometry).Y);
            if (geometry is IMultipoint)
            {
                gView.Framework.Geometry.MultiPoint multipoint = new gView.Framework.Geometry.MultiPoint();
                AddPoints(multipoint, (IPointCollection)geometry);
                return multipoint;
            }
            if (geometry is IPolyline)
            {
                gView.Framework.Geometry.Polyline polyline = new gView.Framework.Geometry.Polyline();
                IGeometryCollection paths = (IGeometryCollection)geometry;
                for (int i = 0; i < paths.GeometryCount; i++)
                {
                    gView.Framework.Geometry.Path path = new gView.Framework.Geometry.Path();
                    // Each part is cast to a point collection; a part that isn't one makes the
                    // cast throw InvalidCastException.
                    AddPoints(path, (IPointCollection)paths.get_Geometry(i));
                    polyline.AddPath(path);
                }
                return polyline;
            }
            if (geometry is IPolygon)
            {
                gView.Framework.Geometry.Polygon polygon = new gView.Framework.Geometry.Polygon();
                IGeometryCollection rings = (IGeometryCollection)geometry;
                for (int i = 0; i < rings.GeometryCount; i++)
                {
                    gView.Framework.Geometry.Ring ring = new gView.Framework.Geometry.Ring();
                    AddPoints(ring, (IPointCollection)rings.get_Geometry(i));
                    polygon.AddRing(ring);
                }
                return polygon;
            }
            if (geometry is IEnvelope)
            {
                IEnvelope envelope = (IEnvelope)geometry;
                // The gView constructor takes minx, miny, maxx, maxy, the order in which they are
                // read here.
                return new gView.Framework.Geometry.Envelope(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax);
            }
            return null;
        }

        private static void AddPoints(gView.Framework.Geometry.IPointCollection gvPoints, IPointCollection points)
        {
            for (int i = 0; i < points.PointCount; i++)
                gvPoints.AddPoint(new gView.Framework.Geometry.Point(points.get_Point(i).X, points.get_Point(i).Y));
        }
    }
}
