/*
 * Tests of the interactive scene window: painting and resizing, arcball rotation and zoom,
 * panning, click picking, selection colouring and its animation, double-click centring, fitted
 * preset views, transparent draw order and the repaint hold. Input goes through SceneWindow's
 * Mouse helper, which takes a handler name and screen coordinates, often projected from world
 * points with OnScreen. The count that Paint returns is compared as primitives per frame.
 * Application.DoEvents lets resize and self-started repaints run between steps. Tests in the
 * assembly run one at a time, since they set shared static members such as
 * SelectionAnimator.SelectionCycle and SceneGlobals.Content.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using App.Cameras;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MileNia.GaltaRa.Geometric;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MileNia.GaltaRa.Tests
{
    public class SceneTests : SceneWindow
    {
        /// <summary>
        /// A press and release at the same screen point make a plain click.
        /// </summary>
        private void Click(Vector3 at)
        {
            Mouse("OnMouseDown", MouseButtons.Left, at);
            Mouse("OnMouseUp", MouseButtons.Left, at);
        }

        private Box AddBox(string id, Vector3 location)
        {
            var box = new Box(id, location, new Vector3(2, 2, 2), Color.Orange);
            Scene.SceneObjects.Add(box);
            Paint();
            return box;
        }

        [Fact]
        public void EveryPaintRendersTheSceneAndAResizeResetsTheViewports()
        {
            AddBox("box", Vector3.Zero);
            Scene.SceneObjects.Add(new AxisGizmo());

            long first = Paint();
            // The count exceeds the box's 12 triangles because the gizmo and background draw too.
            // An equal second count shows that nothing accumulates between frames.
            Assert.True(first > 12);
            Assert.Equal(first, Paint());

            Form.ClientSize = new System.Drawing.Size(300, 200);
            // Lets the resize message be handled before the viewport and back buffer are checked
            // against the new client size.
            Application.DoEvents();
            Assert.Equal(Host.ClientSize.Width, Host.GraphicsDevice.Viewport.Width);
            Assert.Equal(Host.ClientSize.Height, Host.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Equal(Vector2.Zero, Scene.ArcBall.ToNormalizedScreen(Host.ClientSize.Width / 2, Host.ClientSize.Height / 2));
        }

        [Fact]
        public void LeftDragRotatesAndTheWheelZoomsWithinItsLimits()
        {
            Paint();
            Matrix before = Scene.ArcBall.RotationMatrix;
            Mouse("OnMouseDown", MouseButtons.Left, new Vector3(200, 120, 0));
            Mouse("OnMouseMove", MouseButtons.Left, new Vector3(260, 140, 0));
            Mouse("OnMouseUp", MouseButtons.Left, new Vector3(260, 140, 0));
            Assert.NotEqual(before, Scene.ArcBall.RotationMatrix);

            Vector3 position = Scene.ArcBall.Position;
            // One wheel notch of 120 brings the camera to 0.88 of its distance. A hundred more
            // would shrink that to 0.88^100 of it, so the range check shows the zoom stops near a
            // distance of 1.
            Mouse("OnMouseWheel", MouseButtons.None, new Vector3(200, 120, 0), 0, 120);
            Assert.Equal(position.Length() * 0.88f, Scene.ArcBall.Position.Length(), 3);
            for (int i = 0; i < 100; i++)
                Mouse("OnMouseWheel", MouseButtons.None, new Vector3(200, 120, 0), 0, 120);
            Assert.InRange(Scene.ArcBall.Position.Length(), 1, 1.2f);
        }

        [Fact]
        public void RightDragPansTheWorldWithThePointer()
        {
            Paint();
            Vector3 origin = OnScreen(Vector3.Zero);
            // A right drag of (+40,-20) pixels must move the projected world origin by the same
            // amount, to one decimal.
            Mouse("OnMouseDown", MouseButtons.Right, new Vector3(100, 100, 0));
            Mouse("OnMouseMove", MouseButtons.Right, new Vector3(140, 80, 0));
            Mouse("OnMouseUp", MouseButtons.Right, new Vector3(140, 80, 0));

            Vector3 moved = OnScreen(Vector3.Zero);
            Assert.Equal(origin.X + 40, moved.X, 1);
            Assert.Equal(origin.Y - 20, moved.Y, 1);
        }

        [Fact]
        public void AClickSelectsTheNearestObjectAndEmptySpaceClearsIt()
        {
            Box far = AddBox("far", new Vector3(0, 0, 0));
            Box near = AddBox("near", new Vector3(1, 1, 2));
            var curve = new SmoothCurve("curve", new System.Collections.Generic.List<Vector3> { new Vector3(-6, 0, 0), new Vector3(-3, 2, 0), new Vector3(0, -4, 0) }, Color.Blue, 4);
            Scene.SceneObjects.Add(curve);
            Paint();

            // The point (0.6,0.6,1) is within both boxes' x and y range, on the z = 1 plane where
            // they meet; the near box is the one expected to be selected.
            Click(OnScreen(new Vector3(0.6f, 0.6f, 1)));
            Assert.True(near.IsSelected);
            Assert.False(far.IsSelected);

            // Pixel (2,2), by the window corner, hits nothing, so the selection is cleared.
            Click(new Vector3(2, 2, 0));
            Assert.False(near.IsSelected);

            Vector3 onCurve = OnScreen(curve.SmoothPoints[3]);
            // The curve is expected to give -1 from GetDepthAt even at the screen position of one
            // of its own samples.
            Assert.Equal(-1, curve.GetDepthAt(Scene.Effect, (int)onCurve.X, (int)onCurve.Y));
        }

        /// <summary>
        /// Records the diffuse colour the scene sets on the effect before each Draw and counts the
        /// draws, without drawing anything.
        /// </summary>
        private sealed class ColorProbe : SceneObject
        {
            public Vector3 Drawn;
            public int Draws;

            public ColorProbe() { _id = "probe"; _color = Color.Red; }

            public override void Draw(BasicEffect effect) { Drawn = effect.DiffuseColor; Draws++; }
        }

        [Fact]
        public void ASelectedObjectPulsesWhileAnimatedElseTakesTheSelectionColor()
        {
            var probe = new ColorProbe();
            Scene.SceneObjects.Add(probe);
            // With animation off, a selected object is drawn in exactly the selection colour.
            Scene.AnimateSelection = false;
            Scene.SelectionColor = Color.Blue;
            Scene.SceneObjects.SetSelected(probe, true);
            Paint();
            Assert.Equal(Color.Blue.ToVector3(), probe.Drawn);

            Scene.AnimateSelection = true;
            // Resetting the static cycle gives a known starting phase. Then, for 600 ms of pumped
            // messages, repaints must happen without calling Paint and the drawn colour must
            // change.
            SelectionAnimator.SelectionCycle = 0;
            Paint();
            Vector3 first = probe.Drawn;
            int draws = probe.Draws;
            DateTime until = DateTime.Now.AddMilliseconds(600);
            while (DateTime.Now < until)
                Application.DoEvents();
            Assert.True(probe.Draws > draws);
            Assert.NotEqual(first, probe.Drawn);
            Scene.ResetSelection();
        }

        [Fact]
        public void DoubleClickCentresTheViewOnAnObjectOrResetsIt()
        {
            AddBox("box", new Vector3(3, 1, 0));
            Vector3 at = OnScreen(new Vector3(3, 1, 0));
            Click(at);
            // The second press carries a click count of 2, as WinForms delivers it before the
            // double-click event.
            Mouse("OnMouseDown", MouseButtons.Left, at, 2);
            Mouse("OnMouseDoubleClick", MouseButtons.Left, at, 2);
            Mouse("OnMouseUp", MouseButtons.Left, at);
            // Centring on the box at (3,1,0) translates the world by its negation, and a
            // double-click on empty space restores the identity.
            Assert.Equal(Matrix.CreateTranslation(new Vector3(-3, -1, 0)), Scene.WorldMatrix);

            Mouse("OnMouseDoubleClick", MouseButtons.Left, new Vector3(2, 2, 0), 2);
            Assert.Equal(Matrix.Identity, Scene.WorldMatrix);
        }

        [Fact]
        public void PresetViewsSetTheCameraAndFitTheWholeScene()
        {
            Scene.AddPrimitive(PrimitiveKind.Cube, false);
            Assert.Equal(new Vector3(0, 0, -15), Scene.ArcBall.Position);

            AddBox("a", new Vector3(20, 5, 0));
            AddBox("b", new Vector3(30, -5, 10));
            // The hidden box at x = -100 must not count. The minimum (19,-6,-1) comes from box a's
            // x and z and box b's y, each reduced by half of the 2-unit size.
            AddBox("hidden", new Vector3(-100, 0, 0)).IsVisible = false;
            Scene.AddPrimitive(PrimitiveKind.Point, true);
            Paint();

            BoundingBox bounds = Scene.GetBounds();
            Assert.Equal(new Vector3(19, -6, -1), bounds.Min);
            // In the fitted view, the bounds' centre projects to the client centre in whole pixels
            // and both corners stay on screen.
            Vector3 centre = OnScreen((bounds.Min + bounds.Max) / 2);
            Assert.Equal(Host.ClientSize.Width / 2f, centre.X, 0);
            Assert.Equal(Host.ClientSize.Height / 2f, centre.Y, 0);
            foreach (Vector3 corner in new[] { bounds.Min, bounds.Max })
            {
                Vector3 p = OnScreen(corner);
                Assert.InRange(p.X, 0, Host.ClientSize.Width);
                Assert.InRange(p.Y, 0, Host.ClientSize.Height);
            }
        }

        [Fact]
        public void TransparentObjectsDrawAfterOpaqueOnesBackToFront()
        {
            Scene.SceneObjects.Add(new Box("near", new Vector3(0, 0, 10), Vector3.One, new Color(255, 0, 0, 100)));
            Scene.SceneObjects.Add(new Box("solid", Vector3.Zero, Vector3.One, Color.Red));
            Scene.SceneObjects.Add(new Box("far", new Vector3(0, 0, -10), Vector3.One, new Color(255, 0, 0, 100)));
            Scene.AddPrimitive(PrimitiveKind.Sphere, false);
            Paint();
            Mouse("OnMouseWheel", MouseButtons.None, Vector3.Zero, 0, -120);

            // After painting and a zoom-out notch, the collection is expected in draw order. The
            // opaque box comes first, then the alpha-100 boxes from far (z -10) to near (z 10).
            Assert.Equal(new[] { "solid", "far", "near" }, Scene.SceneObjects.Cast<SceneObject>().Select(o => o.Id));
        }

        [Fact]
        public void SetAnimationHoldsRepaintsAndTheBackgroundCanBeTurnedOff()
        {
            long withBackground = Paint();
            // While animation is set, repaints are held: a colour change and pumped messages draw
            // nothing more. Clearing it lets the pending repaint through.
            Scene.SetAnimation(true);
            Scene.SelectionColor = Color.Red;
            Application.DoEvents();
            long held = Host.GraphicsDevice.PrimitivesDrawn;
            Application.DoEvents();
            Assert.Equal(held, Host.GraphicsDevice.PrimitivesDrawn);
            Scene.SetAnimation(false);
            Application.DoEvents();
            Assert.True(Host.GraphicsDevice.PrimitivesDrawn > held);

            Scene.Background = false;
            // Turning the background off removes exactly two primitives from a frame.
            Assert.Equal(withBackground - 2, Paint());
        }
    }
}
