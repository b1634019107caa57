using System;
using System.Collections.Generic;
using System.Linq;
using App.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Poly2Tri;
using System.Xml.Serialization;

namespace MileNia.GaltaRa.Geometric
{
    /// <summary>
    /// A wall whose profile can hold gaps (openings).
    /// </summary>
    [Serializable]
    public sealed class GapWall : GeometricObject
    {
        private List<Vector3> _profile;
        private float _height;
        private List<Gap> _gaps = new List<Gap>();
        private List<float> _heights = new List<float>();
        private List<Vector3> _badPoints = new List<Vector3>();

        /// <summary>
        /// Empty constructor needed for deserialization.
        /// </summary>
        public GapWall() { }

        /// <summary>
        /// Creates a new gap wall.
        /// </summary>
        public GapWall(string name, List<Vector3> profile, float height)
            : base(name)
        {
            _profile = profile;
            _height = height;
        }

        #region Properties.

        /// <summary>
        /// Gets or sets the height of the wall.
        /// </summary>
        [XmlAttribute]
        public float Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                NotifyPropertyChanged(true);
            }
        }

        /// <summary>
        /// Gets or sets the gaps in the wall.
        /// </summary>
        [XmlArray]
        public List<Gap> Gaps
        {
            get
            {
                return _gaps;
            }
            set
            {
                _gaps = value;
                NotifyPropertyChanged(true);
            }
        }

        /// <summary>
        /// Gets or sets the wall profile.
        /// </summary>
        [XmlArray]
        public List<Vector3> Profile
        {
            get
            {
                return _profile;
            }
            set
            {
                _profile = value;
                NotifyPropertyChanged(true);
            }
        }
        #endregion

        /// <summary>
        /// Perform the init() operations on this instance.
        /// </summary>
        /// <param name="graphicsDevice">Current GraphicsDevice.</param>
        public override void LoadContent(GraphicsDevice graphicsDevice)
        {
            base.LoadContent(graphicsDevice);

            ComputeHeights();
            InsertMissingWallSegments();
            Bake();
            CreateBuffers(graphicsDevice);
        }

        /// <summary>
        /// Baking of the gap-based wall.
        /// </summary>
        private void Bake()
        {
            foreach (Gap gap in _gaps)
                BuildGapGeometry(gap);

            BuildProfileWalls(_profile, 0, _height);
        }

        #region Methods.

        /// <summary>
        /// Adds the specified gap to the wall.
        /// </summary>
        /// <param name="gap">Gap to add.</param>
        /// <param name="update">If false, the add operation will not update this wall.
        /// A later call to <see cref="Refresh"/> is then needed for the addition to take effect.
        /// This is usefull for batch gap addition (One update after all state changes are done)</param>
        public void AddGap(Gap gap, bool update = false)
        {
            if (!_gaps.Contains(gap)) 
            { 
                _gaps.Add(gap);
                Satellites.Add(gap.Box);
            }
            
            var gapbox = gap.Box.GetCorners(true);

            var gapDir = gapbox[3] - gapbox[0];
            for (int i = 1; i < _profile.Count; ++i)
            {
                var begin = _profile[i - 1];
                var end = _profile[i];

                gapbox[3].Z = gapbox[0].Z = gapbox[2].Z = gapbox[1].Z = end.Z;

                var v1 = GeometryHelper.SegmentIntersection2D(gapbox[3], gapbox[0], end, begin);
                var v2 = GeometryHelper.SegmentIntersection2D(gapbox[2], gapbox[1], end, begin);

                if (v1 == null && v2 == null) continue;

                var top = new Vector3(end.X, end.Y, end.Z + _height);
                var cross = Vector3.Cross(end - begin, top - begin);

                var dot = Vector3.Dot(Vector3.Normalize(gapDir), Vector3.Normalize(cross));
                if (dot > 0)
                {
                    if (v1 != null)
                        AddPoint(ref i, v1.Value, begin.Z);
                    if (v2 != null)
                        AddPoint(ref i, v2.Value, begin.Z);
                }
                else
                {
                    if (v2 != null)
                        AddPoint(ref i, v2.Value, begin.Z);
                    if (v1 != null)
                        AddPoint(ref i, v1.Value, begin.Z);
                }
            }
            if (update)
                NotifyPropertyChanged(true);
        }

        /// <summary>
        /// Needed in order to update wall after multiple gaps are added.
        /// </summary>
        public void Refresh()
        {
            NotifyPropertyChanged(true);
        }

        /// <summary>
        /// Removes the satellites carrying the gap tag.
        /// </summary>
        public void ClearTaggedSatellites()
        {
            List<string> interGapsIDs = new List<string>();
            foreach (SceneObject obj in Satellites)
            {
                if (obj.Tag == StringTable.Get(564))
                    interGapsIDs.Add(obj.Id);
            }
            foreach (string gapId in interGapsIDs)
                Satellites.RemoveById(gapId);
        }

        /// <summary>
        /// Removes the specifed gap from the wall.
        /// </summary>
        /// <param name="gap">Gap to remove.</param>
        /// <param name="update">If false, the remove operation will not update this wall.
        /// A later call to <see cref="Refresh"/> is then needed for the removal to take effect.</param>
        public void RemoveGap(Gap gap, bool update = false)
        {
            if (_gaps.Contains(gap))
            {
                Satellites.Remove(gap.Box);
                _gaps.Remove(gap);
                if (update)
                    NotifyPropertyChanged(true);
            }
        }

        /// <summary>
        /// Adds a point in the profile, it is needed when creating gaps.
        /// </summary>
        private void AddPoint(ref int i, Vector3 point, float z)
        {
            var v = new Vector3(point.X, point.Y, z);
            
            if (_profile.Contains(v))
                return;
            
            _profile.Insert(i, v);
            _badPoints.Add(v);
            i += 1;
        }

        /// <summary>
        /// Baking of the different elements such as gap (platform under a door) found in a wall.
        /// </summary>
        protected void BuildGapGeometry(Gap gap)
        {
            var gapprofile = gap.Profile; 
            if (gapprofile.Count < 3) return;
            
            var b = gap.Box;

            //performs the yaw and extension correction before computing 
            //the vertices so that the wall is correctly "drilled".
            b.Angle += gap.CorrectionAngle;
            b.Size -= new Vector3(0, gap.Extension, 0);
            var gv = b.GetCorners(true);
            
            var gp = gv[0]; var gq = gv[3]; var gr = gv[4];
            var gs = gv[7];
            
            var gt = gv[1]; var gu = gv[2]; var gw = gv[5];
            var gx = gv[6];

            #region Box-shaped gap.
            //Front.
            AddIndex(CurrentVertex);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex + 3);
            AddIndex(CurrentVertex);
            var normal = Vector3.Cross(gq-gp, gr-gp);
            normal.Normalize();
            AddVertex(gp, normal);
            AddVertex(gr, normal);
            AddVertex(gs, normal);
            AddVertex(gq, normal);
            //Back.
            AddIndex(CurrentVertex);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex + 3);
            AddIndex(CurrentVertex);
            normal = Vector3.Cross(gw-gt, gu-gt);
            normal.Normalize();
            AddVertex(gt, normal);
            AddVertex(gu, normal);
            AddVertex(gx, normal);
            AddVertex(gw, normal);

            //Use Poly2Tri to triangulate the "hole"
            var twoDhole = new List<Vector3>();
            foreach (Vector3 v in gapprofile)
                twoDhole.Add(Vector3.Transform(v, b.LocalTransform));

            var boxHeight = b.Size.Z;
            var gapbottom = b.Location.Z - boxHeight / 2;
            var gaptop = b.Location.Z + boxHeight / 2;

            List<PolygonPoint> holepoints = twoDhole.Select(point => new PolygonPoint(point.X, point.Y)).ToList();

            HandleHazardousPolyPoints(ref holepoints);
            Polygon polygon;

            polygon = new Polygon(holepoints);
            try
            {
                P2T.Triangulate(polygon);
            }
            catch (Exception)
            {
                b.Angle -= gap.CorrectionAngle;
                b.Size += new Vector3(0, gap.Extension, 0);
                return;
            }

            //Bottom and top of the hole, both sides.
            foreach (var t in polygon.Triangles)
            {
                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddVertex(new Vector3((float)t.Points[0].X, (float)t.Points[0].Y, gapbottom), Vector3.Backward);
                AddVertex(new Vector3((float)t.Points[2].X, (float)t.Points[2].Y, gapbottom), Vector3.Backward);
                AddVertex(new Vector3((float)t.Points[1].X, (float)t.Points[1].Y, gapbottom), Vector3.Backward);

                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddVertex(new Vector3((float)t.Points[1].X, (float)t.Points[1].Y, gapbottom), Vector3.Forward);
                AddVertex(new Vector3((float)t.Points[2].X, (float)t.Points[2].Y, gapbottom), Vector3.Forward);
                AddVertex(new Vector3((float)t.Points[0].X, (float)t.Points[0].Y, gapbottom), Vector3.Forward);

                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddVertex(new Vector3((float)t.Points[0].X, (float)t.Points[0].Y, gaptop), Vector3.Backward);
                AddVertex(new Vector3((float)t.Points[2].X, (float)t.Points[2].Y, gaptop), Vector3.Backward);
                AddVertex(new Vector3((float)t.Points[1].X, (float)t.Points[1].Y, gaptop), Vector3.Backward);

                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddVertex(new Vector3((float)t.Points[1].X, (float)t.Points[1].Y, gaptop), Vector3.Forward);
                AddVertex(new Vector3((float)t.Points[2].X, (float)t.Points[2].Y, gaptop), Vector3.Forward);
                AddVertex(new Vector3((float)t.Points[0].X, (float)t.Points[0].Y, gaptop), Vector3.Forward);
            }
            #endregion

            b.Angle -= gap.CorrectionAngle;
            b.Size += new Vector3(0, gap.Extension, 0);
        }

        /// <summary>
        /// Computes heights levels use for the gaps' heights.
        /// </summary>
        private void ComputeHeights()
        {
            _heights.Clear();
            _heights.Add(0);

            foreach (Gap gap in _gaps)
            {
                var cornersg = gap.Box.GetCorners(false);

                float zmin = gap.Box.Location.Z + cornersg[0].Z;
                if (zmin < _height)
                {
                    if (zmin > 0 && !_heights.Contains(zmin))
                        _heights.Add(zmin);
                }

                float zmax = gap.Box.Location.Z + cornersg[4].Z;
                if (zmax >= _height) continue;
                if (zmax <= 0) continue;
                if (!_heights.Contains(zmax))
                    _heights.Add(zmax);
            }

            _heights.Add(_height);
            _heights.Sort();
        }

        /// <summary>
        /// This function fix hazardous polygon points, before calling the triangulation process.
        /// </summary>
        private void HandleHazardousPolyPoints(ref List<PolygonPoint> points)
        {
            if (TriangulationUtil.Orient2d(points[points.Count - 2], points[points.Count - 1], points[0]) ==
                Orientation.Collinear)
                points.RemoveAt(points.Count - 1);

            if (TriangulationUtil.Orient2d(points[points.Count - 1], points[0], points[1]) ==
                Orientation.Collinear)
                points.RemoveAt(0);

            for (var i = 1; i < points.Count - 2; i++)
            {
                if (TriangulationUtil.Orient2d(points[i - 1], points[i], points[i + 1]) !=
                    Orientation.Collinear) continue;
                points.RemoveAt(i--);
            }
        }

        /// <summary>
        /// Creates the wall's vertical segments between height levels, skipping those inside a gap.
        /// </summary>
        private void InsertMissingWallSegments()
        {
            float wallHeight = _heights[0];
            for (int i = 1; i < _heights.Count; ++i)
            {
                float nextHeight = _heights[i];
                for (int j = 0; j < _profile.Count; ++j)
                {
                    int iPrev = (j == 0) ? _profile.Count - 1 : j - 1;
                    
                    #region Right trapezoid segment.
                    var s = _profile[iPrev];
                    s.Z = wallHeight;

                    var e = _profile[j];
                    e.Z = wallHeight;

                    var ss = new Vector3(s.X, s.Y, nextHeight);
                    var ee = new Vector3(e.X, e.Y, nextHeight);

                    var midPoint = (s + ee) / 2;

                    if (!IsOutsideGaps(midPoint))
                        continue;

                    var normal = Vector3.Normalize(Vector3.Cross(ss - s, ee - ss));
                    AddQuad(s, ss, ee, e, normal, false);
                    #endregion
                }
                wallHeight = nextHeight;
            }
        }

        /// <summary>
        /// Checks that the midpoint lies outside every gap in the wall.
        /// </summary>
        private bool IsOutsideGaps(Vector3 midPoint)
        {
            if (_gaps.Count == 0) return true;
            return _gaps.All(gap => !gap.Box.ContainsPoint(midPoint));
        }

        /// <summary>
        /// Adds a quad to the wall's geometry. Used by the baking function
        /// in this class.
        /// </summary>
        /// <param name="v0">First vertice.</param>
        /// <param name="v1">Second vertice.</param>
        /// <param name="v2">Third vertice.</param>
        /// <param name="v3">Fourth vertice.</param>
        /// <param name="normal">Normal of the face.</param>
        /// <param name="oppositenormal">Bool indicating if vertices need to be inverted with regards
        /// to their normal's direction.</param>
        private void AddQuad(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 normal, bool oppositenormal)
        {
            normal.Normalize();
            if (oppositenormal)
            {
                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 3);
                AddVertex(v0, -normal);
                AddVertex(v1, -normal);
                AddVertex(v2, -normal);
                AddVertex(v3, -normal);
            }

            AddIndex(CurrentVertex);
            AddIndex(CurrentVertex + 1);
            AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex);
            AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex + 3);
            AddVertex(v2, normal);
            AddVertex(v1, normal);
            AddVertex(v0, normal);
            AddVertex(v3, normal);
        }

        /// <summary>
        /// Triangulates a horizontal profile and adds its bottom and top faces.
        /// </summary>
        /// <param name="profile">A horizontal profile.</param>
        /// <param name="bottomHeight">Bottom height of the shape.</param>
        /// <param name="topHeight">Height of the shape.</param>
        protected void BuildProfileWalls(List<Vector3> profile, float bottomHeight, float topHeight)
        {
            if (profile.Count < 3)
                return;

            List<PolygonPoint> points = profile.Select(point => new PolygonPoint(point.X, point.Y)).ToList();

            HandleHazardousPolyPoints(ref points);

            var polygon = new Polygon(points);

            try
            {
                P2T.Triangulate(polygon);
            }
            catch (Exception)
            {
                return;
            }

            foreach (var t in polygon.Triangles)
            {
                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddVertex(new Vector3((float)t.Points[0].X, (float)t.Points[0].Y, bottomHeight), Vector3.Forward);
                AddVertex(new Vector3((float)t.Points[1].X, (float)t.Points[1].Y, bottomHeight), Vector3.Forward);
                AddVertex(new Vector3((float)t.Points[2].X, (float)t.Points[2].Y, bottomHeight), Vector3.Forward);
            }

            foreach (var t in polygon.Triangles)
            {
                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddVertex(new Vector3((float)t.Points[2].X, (float)t.Points[2].Y, topHeight), Vector3.Backward);
                AddVertex(new Vector3((float)t.Points[1].X, (float)t.Points[1].Y, topHeight), Vector3.Backward);
                AddVertex(new Vector3((float)t.Points[0].X, (float)t.Points[0].Y, topHeight), Vector3.Backward);
            }
        }
        #endregion
    }
}
