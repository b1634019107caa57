/*
 * Static geometry helpers on XNA types: the merged bounds of visible scene objects, ray–triangle
 * and 2D segment intersection, the closest point between two 3D lines, and a signed angle about an
 * axis. The methods share no state. LineClosestPoint uses AbsoluteValue for its near-zero tests,
 * and the other methods use only their arguments. Near-zero tests compare against float.Epsilon,
 * the smallest positive float, so only zero or denormal values count as degenerate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace App.Cameras
{
    public static class GeometryHelper
    {
        /// <summary>
        /// Extension on a collection of scene objects. When no object is visible it returns a
        /// default BoundingBox, with Min and Max at the origin. Otherwise it starts from the first
        /// visible object's bounds and merges in the bounds of each visible object, skipping hidden
        /// ones.
        /// </summary>
        public static BoundingBox GetCombinedBounds(
            this ICollection<MileNia.GaltaRa.SceneObject> sceneObjects,
            bool recursive = true)
        {
            if (!sceneObjects.Any(sceneObject => sceneObject.IsVisible))
                return new BoundingBox();

            // Starting from a real box rather than an empty one keeps the origin out of the merge.
            // The loop merges the first object again, which leaves the box unchanged.
            var bounds =
                sceneObjects.First(sceneObject => sceneObject.IsVisible).GetBounds(recursive, true);

            foreach (var sceneObject in sceneObjects)
            {
                if (!sceneObject.IsVisible)
                    continue;

                bounds = BoundingBox.CreateMerged(bounds,
                    sceneObject.GetBounds(recursive, true));
            }

            return bounds;
        }
        /// <summary>
        /// Möller–Trumbore test. result gets the t for which Position + t * Direction lies on the
        /// triangle, in multiples of Direction's length, or null on a miss. Example: a ray from
        /// (0,0,1) along (0,0,-1) against (0,0,0),(1,0,0),(0,1,0) gives determinant 1, u = 0, v = 0
        /// and result 1.
        /// </summary>
        public static void RayIntersectsTriangle(ref Ray ray, ref Vector3 vertex1, ref Vector3 vertex2, ref Vector3 vertex3, out float? result)
        {
            Vector3 edge1;
            Vector3.Subtract(ref vertex2, ref vertex1, out edge1);

            Vector3 edge2;
            Vector3.Subtract(ref vertex3, ref vertex1, out edge2);

            Vector3 directionCrossEdge2;
            Vector3.Cross(ref ray.Direction, ref edge2, out directionCrossEdge2);

            float determinant;
            Vector3.Dot(ref edge1, ref directionCrossEdge2, out determinant);

            // A determinant this close to zero means the ray runs parallel to the triangle's
            // plane, and the division below would blow up.
            if ((determinant > -float.Epsilon) && (determinant < float.Epsilon))
            {
                result = null;
                return;
            }

            float inverseDeterminant = 1f / determinant;

            Vector3 distanceVector;
            Vector3.Subtract(ref ray.Position, ref vertex1, out distanceVector);

            float triangleU;
            Vector3.Dot(ref distanceVector, ref directionCrossEdge2, out triangleU);

            triangleU *= inverseDeterminant;

            // u and v are the barycentric weights of vertex2 and vertex3, and the point is inside
            // the triangle, edges included, only when each is at least 0 and u + v is at most 1.
            if ((triangleU < 0) || (triangleU > 1f))
            {
                result = null;
                return;
            }

            Vector3 distanceCrossEdge1;
            Vector3.Cross(ref distanceVector, ref edge1, out distanceCrossEdge1);

            float triangleV;
            Vector3.Dot(ref ray.Direction, ref distanceCrossEdge1, out triangleV);

            triangleV *= inverseDeterminant;

            // A sum above 1 puts the point past the edge opposite vertex1.
            if ((triangleV < 0) || ((triangleU + triangleV) > 1f))
            {
                result = null;
                return;
            }

            float rayDistance;
            Vector3.Dot(ref edge2, ref distanceCrossEdge1, out rayDistance);

            rayDistance *= inverseDeterminant;

            // A negative distance means the triangle lies behind the ray's origin. A hit exactly
            // at the origin, distance 0, still counts.
            if (rayDistance < 0)
            {
                result = null;
                return;
            }

            result = rayDistance;
        }
        public static float AbsoluteValue(float value)
        {
            if (value < 0)
                return -value;

            return value;
        }
        /// <summary>
        /// Uses only X and Y. After the division, numeratorA is the fraction along segment 1 and
        /// numeratorB the fraction along segment 2, and both must be in [0,1]. The returned Z is 0
        /// except in the collinear case. Example: (0,0)-(2,2) against (0,2)-(2,0) gives numerators
        /// -4 and -4 over -8, so both fractions are 0.5 and the result is (1,1,0).
        /// </summary>
        public static Vector3? SegmentIntersection2D(Vector3 start1, Vector3 end1, Vector3 start2, Vector3 end2)
        {
            Vector3 result = new Vector3();

            float numeratorA = (end2.X - start2.X) * (start1.Y - start2.Y)
                                                 - (end2.Y - start2.Y) * (start1.X - start2.X);
            float numeratorB = (end1.X - start1.X) * (start1.Y - start2.Y)
                    - (end1.Y - start1.Y) * (start1.X - start2.X);
            float denominator = (end2.Y - start2.Y) * (end1.X - start1.X)
                    - (end2.X - start2.X) * (end1.Y - start1.Y);

            // A near-zero denominator means the segments are parallel, and the numerators then
            // show whether they also share a line.
            if (Math.Abs(denominator) <= float.Epsilon)
            {
                if (Math.Abs(numeratorA) > float.Epsilon || Math.Abs(numeratorB) > float.Epsilon)
                {
                    // Parallel lines that are not collinear never intersect.
                    return null;
                }
                else
                {
                    // Collinear lines: use the midpoint of the first segment.
                    result = (start1 + end1) / 2;
                    return result;
                }
            }

            numeratorA /= denominator;
            numeratorB /= denominator;

            if ((numeratorA >= 0) && (numeratorA <= 1) && (numeratorB >= 0) && (numeratorB <= 1))
            {
                result.X = start1.X + numeratorA * (end1.X - start1.X);
                result.Y = start1.Y + numeratorA * (end1.Y - start1.Y);

                return result;
            }
            return null;
        }
        public static Vector3? LineClosestPoint(Vector3 line1Start, Vector3 line1End, Vector3 line2Start, Vector3 line2End)
        {
            Vector3 p13;
            p13.X = line1Start.X - line2Start.X;
            p13.Y = line1Start.Y - line2Start.Y;
            p13.Z = line1Start.Z - line2Start.Z;

            Vector3 p43;
            p43.X = line2End.X - line2Start.X;
            p43.Y = line2End.Y - line2Start.Y;
            p43.Z = line2End.Z - line2Start.Z;
            if (AbsoluteValue(p43.X) < float.Epsilon &&
                AbsoluteValue(p43.Y) < float.Epsilon &&
                AbsoluteValue(p43.Z) < float.Epsilon)
                return null;

            Vector3 p21;
            p21.X = line1End.X - line1Start.X;
            p21.Y = line1End.Y - line1Start.Y;
            p21.Z = line1End.Z - line1Start.Z;

            if (AbsoluteValue(p21.X) < float.Epsilon &&
                AbsoluteValue(p21.Y) < float.Epsilon &&
                AbsoluteValue(p21.Z) < float.Epsilon)
                return null;

            float d1343 = p13.X * p43.X +
                                                    p13.Y * p43.Y +
                                                    p13.Z * p43.Z;
            float d4321 = p43.X * p21.X +
                                                    p43.Y * p21.Y +
                                                    p43.Z * p21.Z;
            float d1321 = p13.X * p21.X +
                                                    p13.Y * p21.Y +
                                                    p13.Z * p21.Z;
            float d4343 = p43.X * p43.X +
                                                    p43.Y * p43.Y +
                                                    p43.Z * p43.Z;
            float d2121 = p21.X * p21.X +
                                                    p21.Y * p21.Y +
                                                    p21.Z * p21.Z;

            // Zero for parallel lines, where d2121 * d4343 equals d4321 squared.
            float denominator = d2121 * d4343 - d4321 * d4321;

            if (AbsoluteValue(denominator) < float.Epsilon)
                return null;

            float numerator = d1343 * d4321 - d1321 * d4343;

            // mua and mub place the closest points on each line, measured from that line's start
            // in units of its start-to-end vector.
            float mua = numerator / denominator;
            float mub = (d1343 + d4321 * mua) / d4343;

            Vector3 pointOnLine1;
            pointOnLine1.X = line1Start.X + mua * p21.X;
            pointOnLine1.Y = line1Start.Y + mua * p21.Y;
            pointOnLine1.Z = line1Start.Z + mua * p21.Z;

            Vector3 pointOnLine2;
            pointOnLine2.X = line2Start.X + mub * p43.X;
            pointOnLine2.Y = line2Start.Y + mub * p43.Y;
            pointOnLine2.Z = line2Start.Z + mub * p43.Z;

            return pointOnLine2;
        }
        /// <summary>
        /// Gives the angle in radians, in [-π, π], and makes it positive when from × to points
        /// along reference. The parameters are struct copies, so normalizing them leaves the
        /// caller's vectors alone. Example: from (1,0,0), to (0,1,0) and reference (0,0,1) give
        /// about 1.5708, and reference (0,0,-1) gives about -1.5708.
        /// </summary>
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 reference)
        {
            from.Normalize();
            to.Normalize();
            reference.Normalize();

            float dot = Vector3.Dot(from, to);
            float side = Vector3.Dot(Vector3.Cross(from, to), reference);

            // Rounding can push the dot product of unit vectors just past ±1, where Math.Acos
            // returns NaN.
            dot = MathHelper.Clamp(dot, -1.0f, 1.0f);
            double angle = Math.Acos(dot);
            if (side < 0.0f)
                angle *= -1;

            return (float)angle;
        }
    }
}
