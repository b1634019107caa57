/*
 * Draws an axis marker: three coloured lines of length 5 from the origin along +X, +Y and +Z, each
 * ending in a two-line arrowhead, with an X, Y or Z text label drawn in screen space near each
 * arrowhead. LoadContent loads the label font, creates the SpriteBatch and fills the vertex array.
 * Draw and GetBounds both read fixed slots of that array, so LoadContent must run before either of
 * them.
 */
using Microsoft.Xna.Framework;
using MileNia.GaltaRa;
using MileNia.GaltaRa.Geometric;
using Microsoft.Xna.Framework.Graphics;
using MileNia.GaltaRa.Types;

namespace App.Cameras
{
    public sealed class AxisGizmo : SceneObject
    {
        /// <summary>
        /// Line-list vertices in pairs: slots 0–5 are the X axis, 6–11 the Y axis and 12–17 the Z
        /// axis. In each group the first pair is the shaft and the next two pairs are the
        /// arrowhead. Slots 18–29 keep their default values and are not drawn.
        /// </summary>
        private VertexPcnt[] _lines;

        /// <summary>
        /// Font for writing the axis labels.
        /// </summary>
        private SpriteFont _font;
        /// <summary>
        /// Created in LoadContent on the device the base class holds. It draws the labels after the
        /// lines in each pass.
        /// </summary>
        private SpriteBatch _fontBatch;
        private readonly Color _xAxisColor = Color.Green;
        private readonly Color _yAxisColor = Color.Yellow;
        private readonly Color _zAxisColor = Color.Red;

        /// <summary>
        /// Initializes a new instance of the <see cref="AxisGizmo"/> class.
        /// </summary>
        public AxisGizmo()
        {
            _id = "Translation Gizmo";
        }

        public override void Draw(BasicEffect effect)
        {
            ApplyEffect(effect);
            // Vertex colours are drawn unlit. Lighting is set back afterwards to what it was.
            bool lighting = effect.LightingEnabled;
            effect.LightingEnabled = false;
            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                
                // Nine primitives read the 18 filled vertices, two per line. A higher count would
                // pull in the unset slots past 17.
                _device.DrawUserPrimitives(PrimitiveType.LineList, _lines, 0, 9);

                _fontBatch.Begin();
                // Slot 5 is the lower X arrowhead end at (4.8, -0.1, 0). Projecting it through the
                // effect's world, view and projection gives its pixel position, and the depth in Z
                // is dropped. Slots 11 and 17 are the matching ends on Y and Z.
                Vector3 temp = _device.Viewport.Project(_lines[5].Position, _effect.Projection, _effect.View, _effect.World);
                _fontBatch.DrawString(_font, "X", new Vector2(temp.X, temp.Y), Color.White);
                temp = _device.Viewport.Project(_lines[11].Position, _effect.Projection, _effect.View, _effect.World);
                _fontBatch.DrawString(_font, "Y", new Vector2(temp.X, temp.Y), Color.White);
                temp = _device.Viewport.Project(_lines[17].Position, _effect.Projection, _effect.View, _effect.World);
                _fontBatch.DrawString(_font, "Z", new Vector2(temp.X, temp.Y), Color.White);
                _fontBatch.End();
            }
            effect.LightingEnabled = lighting;
            // This runs after lighting is restored, so the selection is drawn with the caller's
            // lighting setting.
            DrawSelection(effect);
        }

        public override BoundingBox GetBounds(bool includeSatellites, bool multiplyTransform)
        {
            BoundingBox output;
            // A default box has Min and Max at the origin, so the origin stays inside the result
            // even with no satellites.
            output = new BoundingBox();

            if (includeSatellites)
            {
                output = BoundingBox.CreateMerged(output, GeometryHelper.GetCombinedBounds(_satellites, true));
            }
            // Only the three label points are used. For this geometry their box spans (-0.1, -0.1,
            // 0) to (4.8, 4.8, 4.8), and merging in the origin leaves it unchanged.
            BoundingBox temp2 = BoundingBox.CreateFromPoints(
                new[] { _lines[5].Position, _lines[11].Position, _lines[17].Position }
                );
            output = BoundingBox.CreateMerged(output, temp2);
            return output;
        }
        

        public override void LoadContent(GraphicsDevice device)
        {
            base.LoadContent(device);
            // This is loaded through the shared content manager, so a missing asset makes this
            // call fail before any geometry exists.
            _font = SceneGlobals.Content.Load<SpriteFont>("Geometric/Label");
            _fontBatch = new SpriteBatch(_device);

            CreateGeometry();
        }

        private void CreateGeometry()
        {
            _lines = new VertexPcnt[30];

            _lines[0] = new VertexPcnt(new Vector3(0, 0, 0), _xAxisColor);
            // Vector3.Right is +X, and Up and Backward below are +Y and +Z in XNA's right-handed
            // axes.
            _lines[1] = new VertexPcnt(Vector3.Right * 5, _xAxisColor);

            _lines[2] = new VertexPcnt(new Vector3(5, 0, 0), _xAxisColor);
            _lines[3] = new VertexPcnt(new Vector3(4.8f, .1f, 0), _xAxisColor);

            _lines[4] = new VertexPcnt(new Vector3(5, 0, 0), _xAxisColor);
            _lines[5] = new VertexPcnt(new Vector3(4.8f, -.1f, 0), _xAxisColor);

            _lines[6] = new VertexPcnt(new Vector3(0, 0, 0), _yAxisColor);
            _lines[7] = new VertexPcnt(Vector3.Up * 5, _yAxisColor);

            _lines[8] = new VertexPcnt(new Vector3(0, 5, 0), _yAxisColor);
            _lines[9] = new VertexPcnt(new Vector3(.1f, 4.8f, 0), _yAxisColor);

            _lines[10] = new VertexPcnt(new Vector3(0, 5, 0), _yAxisColor);
            _lines[11] = new VertexPcnt(new Vector3(-.1f, 4.8f, 0), _yAxisColor);

            _lines[12] = new VertexPcnt(new Vector3(0, 0, 0), _zAxisColor);
            _lines[13] = new VertexPcnt(Vector3.Backward * 5, _zAxisColor);

            _lines[14] = new VertexPcnt(new Vector3(0, 0, 5), _zAxisColor);
            _lines[15] = new VertexPcnt(new Vector3(0, .1f, 4.8f), _zAxisColor);

            _lines[16] = new VertexPcnt(new Vector3(0, 0, 5), _zAxisColor);
            _lines[17] = new VertexPcnt(new Vector3(0, -.1f, 4.8f), _zAxisColor);                      
            
        }
    }
}
