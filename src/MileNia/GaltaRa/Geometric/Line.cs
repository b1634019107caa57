using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MileNia.GaltaRa.Geometric
{
    /// <summary>
    /// A straight segment between two points
    /// </summary>
    [Serializable]
    public sealed class Line : GeometricObject
    {
        private Vector3 _start;
        private Vector3 _end;

        public Line()
        {
        }

        public Line(string id, Vector3 start, Vector3 end, Color color)
            : base(id)
        {
            _start = start;
            _end = end;
            _color = color;
        }

        /// <summary>
        /// Builds the two vertices and the buffers
        /// </summary>
        /// <param name="device">graphics device</param>
        public override void LoadContent(GraphicsDevice device)
        {
            base.LoadContent(device);

            AddIndex(CurrentVertex);
            AddVertex(_start, Vector3.Zero);
            AddIndex(CurrentVertex);
            AddVertex(_end, Vector3.Zero);

            CreateBuffers(device);
        }

        /// <summary>
        /// Draws the segment as one line primitive
        /// </summary>
        /// <param name="effect">the basic effect</param>
        public override void Draw(BasicEffect effect)
        {
            ApplyEffect(effect);

            _device.SetVertexBuffer(_vertexBuffer);
            _device.Indices = _indexBuffer;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, _vertices.Count, 0, 1);
            }

            DrawSelection(effect);
        }
    }
}
