/*
 * Builds a smooth polyline through a list of control points. Each coordinate gets its own XNA
 * Curve with one key per point, keys are spaced Smoothness apart, tangents come from neighbouring
 * keys, and the curves are sampled at every whole-number position to give SmoothPoints.
 * LoadContent turns consecutive samples into child Line objects, and Draw draws only those lines.
 * The transform and colour overrides store the value in the base and copy it to every existing
 * segment, which keeps the children in step with the curve. Changing Points or Smoothness rebuilds
 * the samples at once, while segments are created in LoadContent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace MileNia.GaltaRa.Geometric
{
    [Serializable]
    public sealed class SmoothCurve : GeometricObject
    {
        /// <summary>
        /// This is the distance between consecutive curve keys. Because sampling steps by 1, it is
        /// also the number of samples per span between two input points. A value of 1 or less skips
        /// smoothing.
        /// </summary>
        private float _smoothness;
        protected Curve _curveX;
        protected Curve _curveY;
        protected Curve _curveZ;
        protected bool _preserveStraightSegments;
        /// <summary>
        /// This holds either the sampled curve or, when no smoothing is done, the very same list
        /// object as _points.
        /// </summary>
        protected List<Vector3> _smoothPoints = new List<Vector3>();
        protected List<Vector3> _points = new List<Vector3>();
        protected List<Line> _segments = new List<Line>();

        /// <summary>
        /// Parameterless constructor for serialization. It leaves smoothness at 0, which means no
        /// smoothing until Smoothness is set.
        /// </summary>
        private SmoothCurve() { }


        public SmoothCurve(string id,List<Vector3> points ,Color color,float smoothness) : base(id)
        {
            _color = color;
            _points = points;
            // The caller's list is kept by reference and smoothness is limited to 1–1000. The
            // Smoothness setter applies no such limit.
            _smoothness = MathHelper.Clamp(smoothness, 1f, 1000f);
        }



        internal SmoothCurve(List<Vector3> points ,float smoothness)
            : this("",points,Color.White,smoothness)
        { }


        [XmlAttribute]
        public float Smoothness
        {
            get { return _smoothness; }
            set
            {
                _smoothness = value;
                // The samples are rebuilt before the change notice, so listeners already see the
                // new SmoothPoints.
                RebuildSmoothPoints();
                NotifyPropertyChanged(true);
            }
        }

        [XmlArray]
        public List<Vector3> Points
        {
            get { return _points; }
            set
            {
                // The list is stored, not copied, so later edits by the caller are picked up only
                // on the next rebuild.
                _points = value;
                RebuildSmoothPoints();
                NotifyPropertyChanged(true);
            }
        }

        /// <summary>
        /// Not serialized, because it is derived from Points and Smoothness.
        /// </summary>
        [XmlIgnore]
        public List<Vector3> SmoothPoints
        {
             get { return _smoothPoints; }
        }


        [XmlElement]
        public override Color Color
        {
            get { return _color; }
            set
            {
                // The base is set first, then each child line. Lines made later in LoadContent
                // read the fields directly rather than going through these setters.
                base.Color = value;
                foreach (Line segment in _segments)
                {
                    segment.Color = value;
                }
            }
        }

        [XmlElement]
        public override Vector3 Location
        {
            get { return _location; }
            set
            {
                base.Location = value;
                foreach (Line segment in _segments)
                {
                    segment.Location = value;
                }
            }
        }

        [XmlElement]
        public override Vector3 Pivot
        {
            get { return _pivot; }
            set
            {
                base.Pivot = value;
                foreach (Line segment in _segments)
                {
                    segment.Pivot = value;
                }
            }
        }

        [XmlElement]
        public override Vector3 Angle
        {
            get { return _angle; }
            set
            {
                base.Angle = value;
                foreach (Line segment in _segments)
                {
                    segment.Angle = value;
                }
            }
        }

        [XmlElement]
        public override Vector3 PivotAngle
        {
            get { return _pivotAngle; }
            set
            {
                base.PivotAngle = value;
                foreach (Line segment in _segments)
                {
                    segment.PivotAngle = value;
                }
            }
        }

        [XmlElement]
        public override Vector3 Scale
        {
            get { return _scale; }
            set
            {
                base.Scale = value;
                foreach (Line segment in _segments)
                {
                    segment.Scale = value;
                }
            }
        }


        public override void LoadContent(GraphicsDevice device)
        {
            // Pushes the stored colour and angle to any existing segments. The segments made
            // below take every stored value themselves.
            Color = _color;
            Angle = _angle;
            
            base.LoadContent(device);

            RebuildSmoothPoints();

            // One Line per consecutive pair of samples, so n samples give n - 1 lines, named from
            // _Line1 up. A reload replaces the earlier lines.
            _segments.Clear();
            for (int i = 1; i < _smoothPoints.Count; i++)
            {
                Line newSegment = new Line(_id + "_Line" + i,_smoothPoints[i-1],_smoothPoints[i],_color);
                newSegment.Location = _location;
                newSegment.Pivot = _pivot;
                newSegment.Angle = _angle;
                newSegment.PivotAngle = _pivotAngle;
                newSegment.Scale = _scale;
                newSegment.LoadContent(device);
                _segments.Add(newSegment);
            }
            // The samples are kept as vertices with no triangles, so picking finds nothing to hit.
            foreach (Vector3 point in _smoothPoints)
                AddVertex(point, Vector3.Zero);
            CreateBuffers(device);
            // Computed from the samples, so with no smoothing it is the box of the input points.
            _boundingBox = BoundingBox.CreateFromPoints(_smoothPoints);
        }


        public override void Draw(BasicEffect effect)
        {
            // Only the child lines are drawn. The vertex buffers made in LoadContent are not used
            // here.
            foreach(Line line in _segments)
            {
                line.Draw(effect);
            }
        }


        public void RebuildSmoothPoints()
        {
            // A smoothness of 1 or less hands back the input list itself. SmoothPoints and Points
            // are then the same object, and each input point becomes one sample.
            if (_smoothness <= 1)
            {
                _smoothPoints = _points;
                return;
            }

            if (_preserveStraightSegments)
            {
                SetupCurveFewPoints();
                return;
            }

            // New curves are created each time, so keys from an earlier rebuild are not carried
            // over.
            _curveX = new Curve();
            _curveY = new Curve();
            _curveZ = new Curve();

            // Oscillate makes evaluation outside the key range reflect back into it. The sampling
            // below stays inside the range, so this matters only to outside callers of
            // EvaluatePoint.
            _curveX.PostLoop = CurveLoopType.Oscillate;
            _curveY.PostLoop = CurveLoopType.Oscillate;
            _curveZ.PostLoop = CurveLoopType.Oscillate;


            _curveX.PreLoop = CurveLoopType.Oscillate;
            _curveY.PreLoop = CurveLoopType.Oscillate;
            _curveZ.PreLoop = CurveLoopType.Oscillate;

            float currentPos = 0;

            // Key k sits at position k * smoothness. For example, points A, B and C with
            // smoothness 4 get keys at 0, 4 and 8.
            foreach (Vector3 point in _points)
            {
                AddCurveKey(point, currentPos);
                currentPos += _smoothness;
                
            }

            // Tangents are set only after all keys exist, because each key's tangent reads its
            // neighbours.
            ComputeTangents();

            _smoothPoints = new List<Vector3>();

           
            currentPos = 0;
            // Samples are taken at 0, 1, 2 and so on up to the last key. With three points and
            // smoothness 4 that is positions 0 to 8: nine samples and so eight lines. With
            // smoothness 2.5 and two points the samples are 0, 1 and 2, so the last key at 2.5 is
            // not sampled. An empty list gives a negative limit and no samples, and one point
            // gives a single sample at 0.
            while (currentPos <= _smoothness * (_points.Count - 1))
            {
                _smoothPoints.Add(EvaluatePoint(currentPos));
                currentPos += 1;
            }
            
            

        }



        /// <summary>
        /// Takes the input points unchanged, like the no-smoothing path.
        /// </summary>
        private void SetupCurveFewPoints()
        {
            _smoothPoints = _points;
        }

        /// <summary>
        /// Adds a key at the same position to all three curves, so the X, Y and Z key lists keep
        /// matching indices, which ComputeTangents relies on.
        /// </summary>
        protected void AddCurveKey(Vector3 point, float position)
        {
            _curveX.Keys.Add(new CurveKey(position, point.X));
            _curveY.Keys.Add(new CurveKey(position, point.Y));
            _curveZ.Keys.Add(new CurveKey(position, point.Z));
        }


        /// <summary>
        /// Each axis is evaluated separately at the same position. The curve fields stay null until
        /// a rebuild with smoothness above 1 creates them.
        /// </summary>
        public Vector3 EvaluatePoint(float positionVal)
        {
            Vector3 newPoint;
            newPoint.X = _curveX.Evaluate(positionVal);
            newPoint.Y = _curveY.Evaluate(positionVal);
            newPoint.Z = _curveZ.Evaluate(positionVal);

            return newPoint;
        }

        public void ComputeTangents()
        {
            for (int currentRow = 0; currentRow < _curveX.Keys.Count; currentRow++)
            {
                // End keys use themselves as the missing neighbour, which gives a one-sided
                // difference.
                int previousRow = currentRow - 1;
                if (previousRow < 0)
                    previousRow = currentRow;

                int nextRow = currentRow + 1;
                if (nextRow == _curveX.Keys.Count)
                    nextRow = currentRow;

                // find out Tangent for X
                CurveKey prev = _curveX.Keys[previousRow];
                CurveKey next = _curveX.Keys[nextRow];
                CurveKey current = _curveX.Keys[currentRow];
                // Each key is read, changed through ref, and written back into its collection
                // slot.
                CalculateTangent(ref prev, ref next, ref current);
                _curveX.Keys[currentRow] = current;

                // find out Tangent for Y
                prev = _curveY.Keys[previousRow];
                next = _curveY.Keys[nextRow];
                current = _curveY.Keys[currentRow];
                CalculateTangent(ref prev, ref next, ref current);
                _curveY.Keys[currentRow] = current;

                // find out Tangent for Z
                prev = _curveZ.Keys[previousRow];
                next = _curveZ.Keys[nextRow];
                current = _curveZ.Keys[currentRow];
                CalculateTangent(ref prev, ref next, ref current);
                _curveZ.Keys[currentRow] = current;
            }

        }

        void CalculateTangent(ref CurveKey prev, ref CurveKey next, ref CurveKey current)
        {
            // Central difference across the neighbours. For keys at 0, 4 and 8 with values 0, 2
            // and 6, the middle key gets dt 8 and dv 6, so both of its tangents are 6 * 4 / 8 = 3.
            // The first key uses itself as prev, so dt 4 and dv 2 give TangentIn 0 and TangentOut
            // 2.
            float dt = next.Position - prev.Position;
            float dv = next.Value - prev.Value;

            // A flat neighbourhood gives zero tangents. This also returns before any division when
            // prev and next are the same key, as with a single point, where dt would be 0.
            if (Math.Abs(dv) < float.Epsilon)
            {
                current.TangentIn = 0;
                current.TangentOut = 0;
                return;
            }

            // hermite spline 
            current.TangentIn = dv * (current.Position - prev.Position) / dt;
            current.TangentOut = dv * (next.Position - current.Position) / dt;

        }
    }
}
