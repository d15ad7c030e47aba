/*
 * Hands out ArcObjects geometry objects, either newly created on each request or reused when
 * recycling is on. In recycling mode, points, paths and rings come from per-type pools. Each pool
 * has a cursor that moves forward on every request, and a new object is created and appended only
 * when the cursor has passed the end of the pool. Reset rewinds all three cursors, so the next
 * round of requests gets the same instances again and overwrites them. The polyline and polygon
 * are single shared instances that are emptied each time they are read.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;

namespace gView.ArcGis.Geodatabase
{
    public class RecyclingGeometryCache
    {
        /// <summary>
        /// Cursors count the pooled objects handed out since the last Reset, so each stays at or
        /// below its pool's Count.
        /// </summary>
        private int _pointIndex = 0, _pathIndex = 0, _ringIndex = 0;
        private List<IPoint> _points = new List<IPoint>();
        private List<IPath> _paths = new List<IPath>();
        private List<IRing> _rings = new List<IRing>();
        private IPolyline _polyline;
        private IPolygon _polygon;

        private bool _recycle = true;
        /// <summary>
        /// With recycle false, every request builds a new object and the pools stay empty.
        /// </summary>
        public RecyclingGeometryCache(bool recycle)
        {
            _recycle = recycle;
        }

        /// <summary>
        /// Rewinds the cursors but keeps the pooled objects. For example, after three Point calls
        /// the pool holds three points; after Reset, four calls reuse those three and append one
        /// more.
        /// </summary>
        public void Reset()
        {
            _pointIndex = 0;
            _pathIndex = 0;
            _ringIndex = 0;
        }

        public IPolygon Polygon
        {
            get
            {
                if (_recycle)
                {
                    if (_polygon == null)
                        _polygon = new PolygonClass();
                    // Any reference a caller kept from an earlier read now sees this same object
                    // emptied.
                    _polygon.SetEmpty();

                    return _polygon;
                }
                else
                {
                    return new PolygonClass();
                }
            }
        }

        public IPolyline Polyline
        {
            get
            {
                if (_recycle)
                {
                    if (_polyline == null)
                        _polyline = new PolylineClass();
                    _polyline.SetEmpty();

                    return _polyline;
                }
                else
                {
                    return new PolylineClass();
                }
            }
        }

        public IPoint Point(double x, double y)
        {
            if (_recycle)
            {
                // The cursor has reached the end of the pool, so a new point is created, stored
                // and counted.
                if (_pointIndex >= _points.Count)
                {
                    IPoint p = new PointClass();
                    p.PutCoords(x, y);
                    _points.Add(p);
                    _pointIndex++;
                    return p;
                }
                else
                {
                    IPoint p = _points[_pointIndex++];
                    // Overwrites coordinates a caller may still hold from before Reset.
                    p.PutCoords(x, y);
                    return p;
                }
            }
            else
            {
                IPoint p = new PointClass();
                p.PutCoords(x, y);
                return p;
            }
        }

        public IPath Path
        {
            get
            {
                if (_recycle)
                {
                    if (_pathIndex >= _paths.Count)
                    {
                        IPath p = new PathClass();
                        _paths.Add(p);
                        _pathIndex++;
                        return p;
                    }
                    else
                    {
                        IPath p = _paths[_pathIndex++];
                        // Clears the vertices left over from the path's previous use.
                        p.SetEmpty();
                        return p;
                    }
                }
                else
                {
                    IPath p = new PathClass();
                    p.SetEmpty();
                    return p;
                }

            }
        }

        public IRing Ring
        {
            get
            {
                if (_recycle)
                {
                    if (_ringIndex >= _rings.Count)
                    {
                        IRing r = new RingClass();
                        _rings.Add(r);
                        _ringIndex++;
                        return r;
                    }
                    else
                    {
                        IRing r = _rings[_ringIndex++];
                        r.SetEmpty();
                        return r;
                    }

                }
                else
                {
                    return new RingClass();
                }
            }
        }
    }
}
