/*
 * Sweeps a profile polygon along a smoothed guide polyline and stitches the result into a triangle
 * mesh. Pipe supplies a circular profile, and Gap only holds data. LoadContent drives the whole
 * flow: it rebuilds the guide from the raw points and smoothness, then GenerateCenterline places
 * copies of the profile along the guide and collects one curve per profile point, and finally
 * BuildMesh joins neighbouring curves into quads before the buffers are created. The steps must
 * run in this order, because BuildMesh reads only the _curves list that GenerateCenterline fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using App.Cameras;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace MileNia.GaltaRa.Geometric
{
    [Serializable]
    public class Loft : GeometricObject
    {
        #region DebugMode
        private const Boolean DebugMode = false;
        #endregion

        #region Variables
        /// <summary>
        /// Replaced in LoadContent, so a SmoothCurve passed to the constructor only contributes its
        /// points and smoothness.
        /// </summary>
        protected SmoothCurve _guide;
        protected List<Vector3> _profile;
        /// <summary>
        /// One curve per profile point, in profile order; BuildMesh treats each neighbouring pair
        /// as a strip of quads.
        /// </summary>
        protected List<SmoothCurve> _curves = new List<SmoothCurve>();
        protected List<SmoothCurve> _pcurves = new List<SmoothCurve>();
        /// <summary>
        /// Placed copies of the profile: one at the start, two per interior guide vertex (before
        /// and after the turn) and one at the end, so 2n-2 copies for n smooth points.
        /// </summary>
        protected List<List<Vector3>> _profiles = new List<List<Vector3>>();
        protected float _radius;
        private SpriteFont _font;
        private SpriteBatch _spriteBatch;

        private float _smoothness;
        /// <summary>
        /// Raw guide points exposed as Guide for serialization; the smoothed guide is rebuilt from
        /// them on load.
        /// </summary>
        protected List<Vector3> _points;

        protected Boolean _createInnerSide;
        #endregion

        public Loft()
        {
        }

        #region Properties

        [XmlAttribute]
        public Boolean CreateInnerSide
        {
            get { return _createInnerSide; }
            set
            {
                _createInnerSide = value;
                NotifyPropertyChanged(true);
            }
        }

        [XmlArray]
        public List<Vector3> Guide
        {
            get { return _points; }
            set { _points = value; }
        }

        [XmlArray]
        public List<Vector3> Profile
        {
            get { return _profile; }
            set { _profile = value; }
        }



        #endregion

        #region Constructors

        public Loft(String name, List<Vector3> guide, List<Vector3> profile, Color color)
            : base(name)
        {
            _points = guide;

            _color = color;
            _profile = profile;
        }

        public Loft(String name, List<Vector3> guide, List<Vector3> profile, Color color, float smoothness) 
            :this(name, guide, profile, color)
        {
            _smoothness = smoothness;
        }

        public Loft(String name, SmoothCurve guide, List<Vector3> profile, Color color)
            : base(name)
        {
            _guide = guide;
            _points = guide.Points;
            _smoothness = guide.Smoothness;

            _color = color;
            _profile = profile;
        }
        #endregion

        #region GeometricObject Overrides

        public override void LoadContent(GraphicsDevice g)
        {
            base.LoadContent(g);

            // The curve is rebuilt here so that a deserialized instance, which only has _points
            // and _smoothness, loads the same way as one built from a constructor.
            _guide = new SmoothCurve("", _points, Color.Cyan, _smoothness);
            _guide.RebuildSmoothPoints();
            GenerateCenterline();
            BuildMesh();
            CreateBuffers(_device);
        }

        public override void Draw(BasicEffect e)
        {
            ApplyEffect(e);

            base.Draw(_effect);
            DrawSelection(_effect);
        }
        #endregion
        #region Common

        /// <summary>
        /// Sets _radius to half the largest distance between any two profile points. For example,
        /// with (0,0,0), (2,0,0) and (0,1,0), the largest distance is √5≈2.236, giving 1.118. The
        /// comparison starts from whatever _radius already holds.
        /// </summary>
        protected void ComputeRadius()
        {
            for(int i = 0; i < _profile.Count; i++)
                for (int j = i + 1; j < _profile.Count; j++)
                {
                    float distance = Vector3.Distance(_profile[i], _profile[j]);

                    if (distance <= _radius)
                        continue;

                    _radius = distance;
                }

            _radius /= 2;
        }


        #endregion

        #region Centerline

        /// <summary>
        /// Walks the smoothed guide one segment at a time, moving the profile along the incoming
        /// direction, then rotating it about the vertex to follow the outgoing direction. Throws if
        /// the smoothed guide has fewer than two points.
        /// </summary>
        private void GenerateCenterline()
        {
            if (_guide.SmoothPoints.Count < 2)
                throw new ArgumentException("Guide must have at least two points.");

            _curves.Clear();
            _profiles.Clear();

            // Each of these curves later receives one point per placed profile, taken from the
            // profile point with the same index.
            for (int j = 0; j < _profile.Count; j++)
                _curves.Add(new SmoothCurve("", new List<Vector3>(), _color, 1f));

            Vector3 DirectionVector, CurrentVect, NextVect;
            List<Vector3> result;

            float previousStep = 0;

            Vector3 CurvePoint = _guide.SmoothPoints[0];
            Vector3 NextPoint = _guide.SmoothPoints[1];
            Vector3 Tangent = NextPoint - CurvePoint;

            DirectionVector = Tangent;
            CurrentVect = CurvePoint;
            NextVect = NextPoint;

            // Uses the world-matrix overload to place the flat profile at the first guide point,
            // facing the first segment.
            result = TranslateProfile(_profile, Tangent, CurvePoint);
            _profiles.Add(result);

            for (int i = 1; i < _guide.SmoothPoints.Count - 1; i++)
            {
                CurvePoint = _guide.SmoothPoints[i];
                NextPoint = _guide.SmoothPoints[i + 1];
                Tangent = NextPoint - CurvePoint;

                // The cross product of the incoming and outgoing directions is the turn axis. When
                // the segments are parallel it is zero, so the angle is forced to 0 and no
                // rotation happens.
                Vector3 RotationAxis = Vector3.Cross(DirectionVector, Tangent);
                if (RotationAxis != Vector3.Zero)
                    RotationAxis.Normalize();

                float AngleBetweenVectors;

                if (RotationAxis != Vector3.Zero)
                    AngleBetweenVectors = GeometryHelper.SignedAngle(DirectionVector, Tangent, RotationAxis);
                else
                    AngleBetweenVectors = 0;

                // Only the magnitude is used; the sense of the turn comes from the cross-product
                // axis.
                float Angle = Math.Abs(AngleBetweenVectors);

                // step is the smallest positive float, and it is set to 0 when the segment is
                // shorter than that, so the forward and backward offsets around each vertex are
                // vanishingly small.
                float step = float.Epsilon;
                if (step > Tangent.Length())
                    step = 0;

                Vector3 directionNormalized = Vector3.Normalize(DirectionVector);
                // Moves the profile to the current vertex: the full length of the incoming
                // segment, less the offset already applied after the previous rotation.
                Vector3 translation = directionNormalized * (DirectionVector.Length() - previousStep - step);

                result = TranslateProfile(result, translation);
                _profiles.Add(result);

                // NextVect still holds the previous segment's end, which is the current vertex, so
                // the rotation pivots about that vertex.
                result = RotateProfile(result, NextVect, RotationAxis, Angle);

                directionNormalized = Vector3.Normalize(Tangent);
                translation = directionNormalized * step * 2;
                result = TranslateProfile(result, translation);
                _profiles.Add(result);

                DirectionVector = Tangent;
                CurrentVect = CurvePoint;
                NextVect = NextPoint;
                previousStep = step;
            }


            // The last segment only needs a translation, with no turn, to bring the profile to the
            // final guide point.
            CurvePoint = _guide.SmoothPoints[_guide.SmoothPoints.Count - 2];
            NextPoint = _guide.SmoothPoints[_guide.SmoothPoints.Count - 1];

            Tangent = NextPoint - CurvePoint;

            Vector3 normalizedtan = Vector3.Normalize(Tangent);
            Vector3 lastTranslation = NextVect - CurrentVect - normalizedtan * previousStep;

            result = TranslateProfile(result, lastTranslation);
            _profiles.Add(result);

            AddPointsForCurves(_profiles[0]);

            // Takes profiles in pairs (i,i+1) and (i+2,i+3), the two sides of one segment. For n=4
            // smooth points there are 6 profiles, so i runs over 0 and 2.
            for (int i = 0; i < _profiles.Count - 3; i += 2)
            {
                List<Vector3> WallOne = _profiles[i];
                List<Vector3> WallTwo = _profiles[i + 1];
                List<Vector3> WallThree = _profiles[i + 2];
                List<Vector3> WallFour = _profiles[i + 3];

                for (int j = 0; j < WallOne.Count; j++)
                {
                    Vector3 PointOne = WallOne[j];
                    Vector3 PointTwo = WallTwo[j];
                    Vector3 PointThree = WallThree[j];
                    Vector3 PointFour = WallFour[j];

                    Vector3? Intersection;

                    // A profile point whose two lines give no closest point adds nothing, so that
                    // curve ends up shorter than the others.
                    if ((Intersection = GeometryHelper.LineClosestPoint(PointOne, PointTwo, PointThree, PointFour)) == null)
                        continue;

                    _curves[j].Points.Add(Intersection.Value);
                }
            }

            AddPointsForCurves(_profiles[_profiles.Count - 1]);
        }

        private List<Vector3> TranslateProfile(List<Vector3> profile, Vector3 translation)
        {
            return profile.Select(v => Vector3.Transform(v, Matrix.CreateTranslation(translation))).ToList();
        }

        private List<Vector3> RotateProfile(List<Vector3> profile, Vector3 PointToTranslate, Vector3 rotationAxis, float angle)
        {
            var transform = Matrix.CreateTranslation(-PointToTranslate) * Matrix.CreateFromAxisAngle(rotationAxis, angle) * Matrix.CreateTranslation(PointToTranslate);

            return profile.Select(v => Vector3.Transform(v, transform)).ToList();
        }

        /// <summary>
        /// Builds a world matrix whose forward axis is the normal. The up vector comes from
        /// crossing the normal with ±Z, or with ±X when the normal lies along Z. For example,
        /// (0,0,-1) crossed with Backward is zero, so Left is used instead.
        /// </summary>
        private List<Vector3> TranslateProfile(List<Vector3> profile, Vector3 normal, Vector3 translation)
        {
            var rotation = normal.X > 0  ? Vector3.Cross(normal, Vector3.Forward) : Vector3.Cross(normal, Vector3.Backward);

            if (rotation == Vector3.Zero)
                rotation = normal.Z > 0 ? Vector3.Cross(normal, Vector3.Right) : Vector3.Cross(normal, Vector3.Left);

            return profile.Select(v => Vector3.Transform(v, Matrix.CreateWorld(translation, Vector3.Normalize(normal), rotation))).ToList();
        }

        /// <summary>
        /// Appends profile[i] to curve i; the profile must have at least as many points as there
        /// are curves.
        /// </summary>
        private void AddPointsForCurves(List<Vector3> profile)
        {
            for (int i = 0; i < _curves.Count; i++)
                _curves[i].Points.Add(profile[i]);
        }

        #endregion

        #region Mesh Creation

        /// <summary>
        /// For each curve, joins it to the curve before it, with curve 0 paired with the last curve
        /// so the surface closes around. Each consecutive point pair becomes a quad made of
        /// triangles (0,1,2) and (0,2,3). Indices are written from CurrentVertex before the four
        /// vertices they refer to are added.
        /// </summary>
        protected virtual void BuildMesh()
        {
            if (_curves.Count < 2)
                throw new ArgumentException("Curves must have at least two points.");


            for (int c = 0; c < _curves.Count; c++)
            {
                List<Vector3> previousCurve = c == 0 ? _curves[_curves.Count - 1].Points : _curves[c - 1].Points;
                List<Vector3> curve = c == 0 ? _curves[0].Points : _curves[c].Points;

                // The loop count comes from the previous curve, so curve must have at least as
                // many points.
                for (int j = 1; j < previousCurve.Count; j++)
                {
                    // Face normal from the edge across the curves and the edge along the previous
                    // curve.
                    Vector3 normal = Vector3.Cross((previousCurve[j] - curve[j]), (previousCurve[j] - previousCurve[j - 1]));
                    normal.Normalize();

                    // The inner face repeats the quad with the same four corners in the opposite
                    // winding, using the unflipped normal.
                    if (CreateInnerSide)
                    {
                        AddIndex(CurrentVertex);
                        AddIndex(CurrentVertex + 1);
                        AddIndex(CurrentVertex + 2);

                        AddIndex(CurrentVertex);
                        AddIndex(CurrentVertex + 2);
                        AddIndex(CurrentVertex + 3);

                        AddVertex(previousCurve[j], normal);
                        AddVertex(previousCurve[j - 1], normal);
                        AddVertex(curve[j - 1], normal);
                        AddVertex(curve[j], normal);
                    }

                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + 1);
                    AddIndex(CurrentVertex + 2);

                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + 2);
                    AddIndex(CurrentVertex + 3);

                    // The outer face always uses the negated normal.
                    AddVertex(curve[j], -normal);
                    AddVertex(curve[j - 1], -normal);
                    AddVertex(previousCurve[j - 1], -normal);
                    AddVertex(previousCurve[j], -normal);
                }
            }

            OnMeshBuilt();
        }

        protected virtual void OnMeshBuilt()
        {

        }
        #endregion
    }

    [Serializable]
    public sealed class Pipe : Loft
    {
        public Pipe() { }
        #region Constructor

        /// <summary>
        /// The empty list given to the base constructor is replaced at once by the circular
        /// profile.
        /// </summary>
        public Pipe(String name, List<Vector3> guide, float pipeRadius, Color color)
            : base(name, guide, new List<Vector3>(), color)
        {
            _radius = pipeRadius;
            CreatePipeProfile();
        }
        #endregion

        #region Pipe Creation

        /// <summary>
        /// Builds a circle of radius _radius in the XY plane, which is the plane the world matrix
        /// orients along the guide. Stepping 6° from 0 to 360 inclusive gives 61 points, with the
        /// last matching the first up to float rounding.
        /// </summary>
        private void CreatePipeProfile()
        {
            _profile = new List<Vector3>();

            const int vertexEveryDeg = 6;

            for (int i = 0; i <= 360; i += vertexEveryDeg)
                _profile.Add(new Vector3((float)Math.Cos(MathHelper.ToRadians(i)) * _radius, (float)Math.Sin(MathHelper.ToRadians(i)) * _radius, 0));
        }

        #endregion

        #region Properties

        [XmlAttribute]
        public float Radius
        {
            get { return _radius; }
            // Rebuilds the circular profile immediately, so the profile always matches the new
            // radius.
            set
            {
                _radius = value;
                CreatePipeProfile();
                NotifyPropertyChanged(true);
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds a box, a profile, an extension length and a correction angle as public fields; the
    /// constructor sets only the box and the profile.
    /// </summary>
    [Serializable]
    public sealed class Gap
    {
        public Box Box;
        public List<Vector3> Profile;
        public float Extension;
        public Vector3 CorrectionAngle;

        public Gap()
        {
        }

        #region Constructor

        public Gap(Box b, List<Vector3> profile)
        {
            Box = b;
            Profile = profile;
        }

        #endregion
    }
}
