using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MileNia.GaltaRa;

namespace App.Cameras
{
    /// <summary>
    /// Windows Forms control that shows a <see cref="MileNia.GaltaRa.Scene"/>: once its handle exists it
    /// creates the graphics device, the content manager and its scene, and every paint renders them.
    /// </summary>
    public class RenderHost : Control, IGraphicsDeviceService
    {
        private GraphicsDevice _device;

        public RenderHost()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);
        }

        /// <summary>
        /// The scene shown in this control
        /// </summary>
        public Scene Scene { get; private set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return _device; }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_device != null)
                return;

            PresentationParameters parameters = new PresentationParameters();
            parameters.BackBufferWidth = Math.Max(ClientSize.Width, 1);
            parameters.BackBufferHeight = Math.Max(ClientSize.Height, 1);
            parameters.DeviceWindowHandle = Handle;
            parameters.IsFullScreen = false;
            _device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, parameters);

            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(IGraphicsDeviceService), this);
            SceneGlobals.RenderControl = this;
            SceneGlobals.Content = new ContentManager(services, "Content");

            Scene = new Scene(this, _device);
        }

        /// <summary>
        /// Draws the scene on the device and presents it; paints a message instead when the device
        /// cannot be used
        /// </summary>
        public void Render()
        {
            if (Scene == null)
                return;

            string error = PrepareDevice();
            if (error == null)
            {
                _device.Viewport = new Viewport(0, 0, ClientSize.Width, ClientSize.Height);
                Scene.Render();
                _device.Present();
                return;
            }

            using (Graphics graphics = CreateGraphics())
            {
                graphics.Clear(System.Drawing.Color.CornflowerBlue);
                using (Brush brush = new SolidBrush(System.Drawing.Color.Black))
                    graphics.DrawString(error, Font, brush, ClientRectangle);
            }
        }

        /// <summary>
        /// Resets the device when it is not reset or its size differs from the client size
        /// </summary>
        /// <returns>null when the device can draw, else the message to show</returns>
        private string PrepareDevice()
        {
            if (_device.GraphicsDeviceStatus == GraphicsDeviceStatus.Lost)
                return Messages.GraphicsDeviceLost;

            PresentationParameters parameters = _device.PresentationParameters;
            bool sizeChanged = ClientSize.Width > 0 && ClientSize.Height > 0 &&
                (parameters.BackBufferWidth != ClientSize.Width || parameters.BackBufferHeight != ClientSize.Height);
            if (_device.GraphicsDeviceStatus == GraphicsDeviceStatus.NotReset || sizeChanged)
            {
                try
                {
                    parameters.BackBufferWidth = Math.Max(ClientSize.Width, 1);
                    parameters.BackBufferHeight = Math.Max(ClientSize.Height, 1);
                    _device.Reset(parameters);
                }
                catch (Exception ex)
                {
                    return Messages.DeviceResetFailed + Environment.NewLine + ex.Message;
                }
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Render();
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
    }
}
