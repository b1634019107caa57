/*
 * Unit tests for the geometric scene objects and GeometryHelper. Each test builds a fresh object
 * collection from TestDevice and adds boxes, spheres, curves, pipes, lofts, gap walls or an axis
 * gizmo, then checks vertex counts, bounds, textures and drawn primitive counts. Geometry is read
 * only after an object has been added, and invalid shapes are expected to throw when they are
 * added. The satellite test checks that children join and leave the collection with their parent.
 * The last three tests call the ray, segment and angle helpers directly with small hand-worked
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using App.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MileNia.GaltaRa.Geometric;
using Xunit;
using Color = Microsoft.Xna.Framework.Color;

namespace MileNia.GaltaRa.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Compares by Euclidean distance, so the tolerance bounds the whole vector's error rather
        /// than each component; the message prints both vectors.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + " but was " + actual);
        }

        [Fact]
        public void BoxHas24VerticesAnd12TrianglesAndFollowsSizeAndLocation()
        {
            var objects = TestDevice.Collection();
            // Location is the centre and Size the full extent, so centre (1,2,3) with size (2,4,6)
            // gives bounds from (0,0,0) to (2,4,6).
            var box = new Box("box", new Vector3(1, 2, 3), new Vector3(2, 4, 6), Color.Red);
            objects.Add(box);

            // Six faces of four unshared corners give 24 vertices, and 12 triangles as a list give
            // 36 positions.
            Assert.Equal(24, box.GetVertexPositions(false, false).Length);
            Assert.Equal(12 * 3, box.GetVertexPositions(true, false).Length);
            BoundingBox bounds = box.GetBounds(false, true);
            AssertNear(new Vector3(0, 0, 0), bounds.Min);
            AssertNear(new Vector3(2, 4, 6), bounds.Max);
            // (1.5,3.9,0.1) is just inside on every axis, while (1,2,6.5) lies 0.5 past the top in
            // z.
            Assert.True(box.ContainsPoint(new Vector3(1.5f, 3.9f, 0.1f)));
            Assert.False(box.ContainsPoint(new Vector3(1, 2, 6.5f)));

            box.Size = new Vector3(4, 4, 4);
            box.Location = Vector3.Zero;
            bounds = box.GetBounds(false, true);
            AssertNear(new Vector3(-2, -2, -2), bounds.Min);
            AssertNear(new Vector3(2, 2, 2), bounds.Max);

            // A 45-degree turn about z moves the corners of the 4 by 4 square, which are 2√2 from
            // the centre, onto the x and y axes, so the bounds widen to ±2.8284 while z stays ±2.
            box.Angle = new Vector3(0, 0, MathHelper.PiOver2 / 2);
            bounds = box.GetBounds(false, true);
            AssertNear(new Vector3(-2.8284f, -2.8284f, -2), bounds.Min);
            AssertNear(new Vector3(2.8284f, 2.8284f, 2), bounds.Max);
        }

        [Fact]
        public void BoxTextureFromAFileLoadsAtTheNextLoadThenTheFileIsDeleted()
        {
            var objects = TestDevice.Collection();
            var box = new Box("box", Vector3.Zero, Vector3.One, Color.White);
            objects.Add(box);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(8, 4))
                bitmap.Save(path, ImageFormat.Png);

            box.SetImage(path, true);

            Assert.Equal(8, box.Texture.Width);
            Assert.Equal(4, box.Texture.Height);
            Assert.False(File.Exists(path));
            var effect = new BasicEffect(objects.Device);
            // Draw is expected to switch texturing off on the shared effect before it returns, so
            // the next object drawn with that effect is untextured.
            box.Draw(effect);
            Assert.False(effect.TextureEnabled);
        }

        [Fact]
        public void BoxTextureFromAWideImageComesDownTo1024()
        {
            var objects = TestDevice.Collection();
            var box = new Box("box", Vector3.Zero, Vector3.One, Color.White);
            objects.Add(box);

            using (var image = new Bitmap(2048, 512))
                box.SetImage(image);

            // The 2048 by 512 image is halved on both axes, keeping its 4:1 aspect: 1024 by 256.
            Assert.Equal(1024, box.Texture.Width);
            Assert.Equal(256, box.Texture.Height);
        }

        [Fact]
        public void SphereCountsFollowTessellationAndUnder3IsRefused()
        {
            var objects = TestDevice.Collection();
            var sphere = new Sphere("sphere", 2, 4, Vector3.Zero, Color.Red);
            objects.Add(sphere);

            // two poles and three rings of eight; 8 + 8 fan triangles and 2 * 8 * 2 between rings
            Assert.Equal(2 + 3 * 8, sphere.GetVertexPositions(false, false).Length);
            // 8 + 8 + 32 = 48 triangles, three positions each.
            Assert.Equal(48 * 3, sphere.GetVertexPositions(true, false).Length);
            AssertNear(new Vector3(-2, -2, -2), sphere.GetBounds(false, true).Min, 1e-2f);

            // Tessellation 2 is under the minimum of 3, so constructing and adding this sphere
            // must throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => objects.Add(new Sphere("flat", 1, 2, Vector3.Zero, Color.Red)));
        }

        [Fact]
        public void SmoothCurveSamplesPassThroughThePointsWithOneLinePerPair()
        {
            var points = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(2, 4, 0), new Vector3(6, 0, 0) };
            var objects = TestDevice.Collection();
            var curve = new SmoothCurve("curve", points, Color.Blue, 1);
            objects.Add(curve);
            Assert.Equal(points, curve.SmoothPoints);

            curve.Smoothness = 4;

            // Smoothness 4 splits each of the two spans into four steps, giving 2 × 4 + 1 = 9
            // samples with the given points at indices 0, 4 and 8.
            Assert.Equal(9, curve.SmoothPoints.Count);
            AssertNear(points[0], curve.SmoothPoints[0]);
            AssertNear(points[1], curve.SmoothPoints[4]);
            AssertNear(points[2], curve.SmoothPoints[8]);
            long before = objects.Device.PrimitivesDrawn;
            curve.Draw(new BasicEffect(objects.Device));
            // Nine samples joined in order make eight line primitives, one per consecutive pair.
            Assert.Equal(8, objects.Device.PrimitivesDrawn - before);

            // The initializer sets Color and Location before Add, and the bounds start at the
            // lowest raw point (0,0,0) shifted to (0,0,5).
            var moved = new SmoothCurve("moved", points, Color.Blue, 1) { Color = Color.Red, Location = new Vector3(0, 0, 5) };
            objects.Add(moved);
            Assert.Equal(Color.Red, moved.Color);
            Assert.Equal(new Vector3(0, 0, 5), moved.Location);
            AssertNear(new Vector3(0, 0, 5), moved.GetBounds(false, true).Min);
        }

        [Fact]
        public void PipeIsSweptAlongItsGuide()
        {
            var objects = TestDevice.Collection();
            var guide = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 10), new Vector3(10, 0, 10) };
            var pipe = new Pipe("pipe", guide, 1, Color.Yellow);
            objects.Add(pipe);

            BoundingBox bounds = pipe.GetBounds(false, true);
            // The radius-1 tube extends one unit either side of the guide but not past its ends.
            // So z starts at 0 and x stops at 10, while the bend at (0,0,10) pushes z up to 11.
            AssertNear(new Vector3(-1, -1, 0), bounds.Min, 1e-2f);
            AssertNear(new Vector3(10, 1, 11), bounds.Max, 1e-2f);
            Assert.True(pipe.GetVertexPositions(true, false).Length > 0);

            var straight = new Pipe("straight", new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 5), new Vector3(0, 0, 10) }, 1, Color.Yellow);
            objects.Add(straight);
            AssertNear(new Vector3(1, 1, 10), straight.GetBounds(false, true).Max, 1e-2f);

            // 61 profile points, four vertices a quad: a guide of 300 points needs more than 16-bit indices
            var helix = Enumerable.Range(0, 300).Select(i => new Vector3((float)Math.Cos(i * 0.1) * 10, (float)Math.Sin(i * 0.1) * 10, i * 0.1f)).ToList();
            Assert.Throws<ArgumentOutOfRangeException>(() => objects.Add(new Pipe("long", helix, 0.5f, Color.Yellow)));
        }

        [Fact]
        public void LoftFollowsAGivenCurveAndAGuideOfFewerThanTwoPointsIsRefused()
        {
            var objects = TestDevice.Collection();
            var square = new List<Vector3> { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0) };
            var guide = new SmoothCurve("guide", new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 6) }, Color.Cyan, 1);
            // The 2 by 2 square is swept along the straight curve from z 0 to z 6, so the loft's
            // top corner is (1,1,6).
            var onCurve = new Loft("onCurve", guide, square, Color.Green);
            objects.Add(onCurve);
            AssertNear(new Vector3(1, 1, 6), onCurve.GetBounds(false, true).Max, 1e-2f);

            // The constructor accepts the one-point guide; the ArgumentException is expected only
            // when the loft is added.
            var loft = new Loft("loft", new List<Vector3> { Vector3.Zero }, square, Color.Red);

            Assert.Throws<ArgumentException>(() => objects.Add(loft));
        }

        [Fact]
        public void GapWallLeavesTheGapOpenAndTriangulatesItsFloorAndTop()
        {
            var objects = TestDevice.Collection();
            var profile = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0.2f, 0), new Vector3(0, 0.2f, 0) };
            var wall = new GapWall("wall", profile, 3);
            objects.Add(wall);

            // The door box spans x 4..6, y -0.4..0.6 and z 0..2, which goes right through the
            // 0.2-thick wall.
            var door = new Box("door", new Vector3(5, 0.1f, 1), new Vector3(2, 1, 2), Color.Gray);
            var footprint = new List<Vector3> { new Vector3(-1, -0.5f, 0), new Vector3(1, -0.5f, 0), new Vector3(1, 0.5f, 0), new Vector3(-1, 0.5f, 0) };
            wall.AddGap(new Gap(door, footprint), true);

            Vector3[] triangles = wall.GetVertexPositions(true, false);
            // Each triangle's centroid is tested against the door's volume shrunk by 0.001 on
            // every side, so faces that only touch the opening's boundary pass.
            for (int i = 0; i < triangles.Length; i += 3)
            {
                Vector3 centre = (triangles[i] + triangles[i + 1] + triangles[i + 2]) / 3;
                bool inside = centre.X > 4.001f && centre.X < 5.999f && centre.Y > -0.399f && centre.Y < 0.599f && centre.Z > 0.001f && centre.Z < 1.999f;
                Assert.False(inside, "a wall face crosses the gap at " + centre);
            }
            int top = 0;
            // Counts the triangles lying wholly in the plane z = 2 within x 4..6, the faces along
            // the top of the opening; exactly four are expected.
            for (int i = 0; i < triangles.Length; i += 3)
                if (triangles.Skip(i).Take(3).All(v => Math.Abs(v.Z - 2) < 1e-4f && v.X >= 4 - 1e-4f && v.X <= 6 + 1e-4f))
                    top++;
            Assert.Equal(4, top);
            // The door given to AddGap is expected in the collection under its own id, as the same
            // instance.
            Assert.Same(door, objects["door"]);

            // two points in a row on one edge: the top face is still the two triangles of the rectangle
            var dotted = new GapWall("dotted", new List<Vector3> { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(4, 0, 0), new Vector3(6, 0, 0), new Vector3(6, 1, 0), new Vector3(0, 1, 0) }, 3);
            objects.Add(dotted);
            triangles = dotted.GetVertexPositions(true, false);
            Assert.Equal(2, Enumerable.Range(0, triangles.Length / 3).Count(t => triangles.Skip(t * 3).Take(3).All(v => v.Z == 3)));
        }

        [Fact]
        public void AxisGizmoLoadsItsLabelFontAndBoundsItsArrows()
        {
            // The gizmo's label font comes through SceneGlobals.Content, so a content manager
            // rooted at Content must be set before the gizmo is created and added.
            SceneGlobals.Content = new ContentManager(null, "Content");
            var objects = TestDevice.Collection();
            var gizmo = new AxisGizmo();
            objects.Add(gizmo);

            BoundingBox bounds = gizmo.GetBounds(false, true);
            AssertNear(new Vector3(-0.1f, -0.1f, 0), bounds.Min);
            AssertNear(new Vector3(4.8f, 4.8f, 4.8f), bounds.Max);
        }

        [Fact]
        public void SatellitesFollowTheirParentInAndOutOfTheCollection()
        {
            var objects = TestDevice.Collection();
            // Satellite locations are relative to the parent: child (0,2,0) under parent (1,0,0)
            // is at (1,2,0). Adding the parent brings the child into the collection with it.
            var parent = new Box("parent", new Vector3(1, 0, 0), Vector3.One, Color.Red);
            var child = new Box("child", new Vector3(0, 2, 0), Vector3.One, Color.Red);
            parent.Satellites.Add(child);
            objects.Add(parent);
            Assert.Same(child, objects["child"]);
            AssertNear(new Vector3(1, 2, 0), child.AbsoluteLocation);
            parent.Location = new Vector3(5, 0, 0);
            // With the parent at (5,0,0) the child is at (5,2,0), and its unit box's bounds start
            // half a unit lower on each axis: (4.5,1.5,-0.5).
            AssertNear(new Vector3(4.5f, 1.5f, -0.5f), child.GetBounds(false, true).Min);
            AssertNear(new Vector3(5, 2, 0), child.AbsoluteLocation);

            var late = new Sphere("late", 1, 3, Vector3.Zero, Color.Red);
            parent.Satellites.Add(late);
            // A satellite added while its parent is in the collection joins at once and leaves
            // when removed; the indexer gives null for an absent id.
            Assert.Same(late, objects["late"]);
            parent.Satellites.Remove(late);
            Assert.Null(objects["late"]);

            // Removing the parent also removes the child, and satellites added after that, or
            // after Clear, never reach the collection.
            objects.Remove(parent);
            Assert.Empty(objects);
            parent.Satellites.Add(new Box("after", Vector3.Zero, Vector3.One, Color.Red));
            Assert.Empty(objects);

            objects.Add(child);
            objects.Clear();
            child.Satellites.Add(new Box("afterClear", Vector3.Zero, Vector3.One, Color.Red));
            Assert.Empty(objects);
        }

        [Fact]
        public void RayTriangleIntersectionHitsAndMisses()
        {
            Vector3 a = new Vector3(0, 0, 0), b = new Vector3(1, 0, 0), c = new Vector3(0, 1, 0);
            // The triangle lies in z = 0. The ray starts 5 above it at (0.2,0.2) and points along
            // -z, so it hits at distance 5.
            var ray = new Ray(new Vector3(0.2f, 0.2f, 5), Vector3.Forward);
            float? hit;
            GeometryHelper.RayIntersectsTriangle(ref ray, ref a, ref b, ref c, out hit);
            Assert.Equal(5f, hit.Value, 4);

            // Here x + y = 1.6, beyond the hypotenuse x + y = 1, so the ray misses.
            ray.Position = new Vector3(0.8f, 0.8f, 5);
            GeometryHelper.RayIntersectsTriangle(ref ray, ref a, ref b, ref c, out hit);
            Assert.Null(hit);
        }

        [Fact]
        public void SegmentIntersectionCrossingParallelAndCollinear()
        {
            Vector3? crossing = GeometryHelper.SegmentIntersection2D(new Vector3(0, 0, 0), new Vector3(2, 2, 0), new Vector3(0, 2, 0), new Vector3(2, 0, 0));
            AssertNear(new Vector3(1, 1, 0), crossing.Value);
            Assert.Null(GeometryHelper.SegmentIntersection2D(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 1, 0), new Vector3(2, 1, 0)));
            // The collinear segments [0,2] and [1,3] overlap from x = 1, and that start of the
            // overlap is what is returned.
            Vector3? collinear = GeometryHelper.SegmentIntersection2D(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(1, 0, 0), new Vector3(3, 0, 0));
            AssertNear(new Vector3(1, 0, 0), collinear.Value);
        }

        [Fact]
        public void SignedAngleIsNegativeTheOtherWayRound()
        {
            // Right to Up turns positively about Backward (+z), which is the direction of Right ×
            // Up by the right-hand rule. Swapping the two vectors turns the other way, giving
            // -π/2.
            float quarter = GeometryHelper.SignedAngle(Vector3.Right, Vector3.Up, Vector3.Backward);
            Assert.Equal(MathHelper.PiOver2, quarter, 4);
            Assert.Equal(-MathHelper.PiOver2, GeometryHelper.SignedAngle(Vector3.Up, Vector3.Right, Vector3.Backward), 4);
        }
    }
}
