/*
 * Hosts a RenderHost that fills a 400 by 300 form, so tests can paint its scene, count the
 * primitives drawn and feed it mouse input as a user would. The constructor shows the form before
 * any test body runs. Paint, Mouse and OnScreen all go through Host, and Dispose closes the form.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using App.Cameras;
using Microsoft.Xna.Framework;

namespace MileNia.GaltaRa.Tests
{
    /// <summary>
    /// A window whose RenderHost shows a scene, driven through the control's own mouse events
    /// </summary>
    public abstract class SceneWindow : IDisposable
    {
        protected readonly Form Form;
        protected readonly RenderHost Host;

        protected SceneWindow()
        {
            Form = new Form { Width = 400, Height = 300 };
            Host = new RenderHost { Dock = DockStyle.Fill };
            Form.Controls.Add(Host);
            Form.Show();
            // Pumps the messages queued by Show before a test touches Host.
            Application.DoEvents();
        }

        public virtual void Dispose()
        {
            Form.Dispose();
        }

        protected Scene Scene
        {
            // Read fresh on every access, so tests call it again after Merge to get the scene that
            // is live now.
            get { return Host.Scene; }
        }

        /// <summary>Paints the window now; returns the primitives the device was asked to draw</summary>
        protected long Paint()
        {
            long before = Host.GraphicsDevice.PrimitivesDrawn;
            Host.Refresh();
            Application.DoEvents();
            // The device counter is cumulative, so only the difference covers this paint; Refresh
            // repaints at once rather than only invalidating.
            return Host.GraphicsDevice.PrimitivesDrawn - before;
        }

        protected void Mouse(string handler, MouseButtons button, Vector3 at, int clicks = 1, int delta = 0)
        {
            // MethodInfo.Invoke dispatches virtually, so a name such as OnMouseDown reaches any
            // override in RenderHost; X and Y are truncated to ints and Z is ignored.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Host, new object[] { new MouseEventArgs(button, clicks, (int)at.X, (int)at.Y, delta) });
        }

        protected Vector3 OnScreen(Vector3 point)
        {
            // Project returns pixel X and Y and a depth in Z, with Z dropped by Mouse.
            return Scene.Viewport.Project(point, Scene.Effect.Projection, Scene.Effect.View, Scene.WorldMatrix);
        }
    }
}
