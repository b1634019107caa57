/*
 * Draws a window-filling quad of two triangles with a colour at each corner, which the GPU blends
 * into a gradient. Each Draw saves the effect's view, projection and lighting, switches to a fixed
 * orthographic camera sized to the render control's client area, rebuilds the vertices, draws them
 * and restores the saved settings. Colour setters call NotifyPropertyChanged(true), and Draw picks
 * up the new colour when it rebuilds the vertices.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MileNia.GaltaRa;
using MileNia.GaltaRa.Types;

#endregion

namespace App.Cameras
{
    /// <summary>Full-window quad with a colour gradient, drawn behind the scene.</summary>
    internal sealed class GradientBackdrop : MileNia.GaltaRa.SceneObject
    {
        /// <summary>
        /// Written anew on every Draw, so the quad follows the current window size.
        /// </summary>
        private readonly VertexPcnt[] _vertices = new VertexPcnt[6];

        private Color _bottomLeftColor = Color.PaleGreen;
        private Color _bottomRightColor = Color.PaleGreen;
        private Color _topLeftColor = Color.DarkGreen;
        private Color _topRightColor = Color.DarkGreen;

        public GradientBackdrop() : base()
        {
            _id = StringTable.Get(1307);
        }
        /// <summary>
        /// Gives a vertical gradient, with both top corners in topColor and both bottom corners in
        /// bottomColor.
        /// </summary>
        public GradientBackdrop(Color bottomColor, Color topColor)
        {
            _topRightColor =
            _topLeftColor = topColor;
            _bottomRightColor =
            _bottomLeftColor = bottomColor;
        }

        public Color TopRightColor
        {
            get { return _topRightColor; }
            set {
                _topRightColor = value;
                NotifyPropertyChanged(true);
            }
        }
        public Color BottomRightColor
        {
            get { return _bottomRightColor; }
            set {
                _bottomRightColor = value;
                NotifyPropertyChanged(true);
            }
        }
        public Color TopLeftColor
        {
            get { return _topLeftColor; }
            set {
                _topLeftColor = value;
                NotifyPropertyChanged(true);
            }
        }
        public Color BottomLeftColor
        {
            get { return _bottomLeftColor; }
            set {
                _bottomLeftColor = value;
                NotifyPropertyChanged(true);
            }
        }

        public override void Draw(BasicEffect effect)
        {
            if (!IsVisible) return;
            base.Draw(effect);
            _effect.World = Matrix.Identity;

            Matrix projection = _effect.Projection;
            Matrix view = _effect.View;
            bool lighting = _effect.LightingEnabled;

            // The camera sits at the origin looking down -Z. With an orthographic width and height
            // equal to the client size, one unit is one pixel, and z = -3000 is the far end of the
            // 0–3000 depth range.
            _effect.View = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0, 0, -3000), Vector3.Up);
            _effect.Projection = Matrix.CreateOrthographic(SceneGlobals.RenderControl.ClientSize.Width, SceneGlobals.RenderControl.ClientSize.Height, 0.0f, 3000.0f);
            // Turned off so the vertex colours show unshaded.
            _effect.LightingEnabled = false;

            // For an 800×600 client area the corners land at x = ±400, y = ±300. The triangles are
            // 0-1-2 (top-left, top-right, bottom-right) and 3-4-5 (bottom-right, bottom-left,
            // top-left).
            float halfWidth = SceneGlobals.RenderControl.ClientSize.Width / 2f;
            float halfHeight = SceneGlobals.RenderControl.ClientSize.Height / 2f;

            // Create the quad first
            _vertices[0] = new VertexPcnt(new Vector3(-halfWidth, halfHeight, -3000), _topLeftColor);
            _vertices[1] = new VertexPcnt(new Vector3(halfWidth, halfHeight, -3000), _topRightColor);
            _vertices[2] = new VertexPcnt(new Vector3(halfWidth, -halfHeight, -3000), _bottomRightColor);
            _vertices[3] = new VertexPcnt(new Vector3(halfWidth, -halfHeight, -3000), _bottomRightColor);
            _vertices[4] = new VertexPcnt(new Vector3(-halfWidth, -halfHeight, -3000), _bottomLeftColor);
            _vertices[5] = new VertexPcnt(new Vector3(-halfWidth, halfHeight, -3000), _topLeftColor);

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _device.DrawUserPrimitives(PrimitiveType.TriangleList, _vertices, 0, 2);
            }

            // Restoring these keeps the backdrop's camera and lighting from carrying into objects
            // drawn later with this effect.
            _effect.LightingEnabled = lighting;
            _effect.View = view;
            _effect.Projection = projection;
        }
        /// <summary>
        /// Nothing is created here, because Draw builds the vertices.
        /// </summary>
        public override void LoadContent(GraphicsDevice device)
        {
            base.LoadContent(device);
        }
    }
}
