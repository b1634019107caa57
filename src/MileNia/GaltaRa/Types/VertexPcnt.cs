using System;
using Microsoft.Xna.Framework;

namespace MileNia.GaltaRa.Types
{
    /// <summary>
    /// Vertex with position, color, normal and texture coordinates
    /// </summary>
    [Serializable]
    public struct VertexPcnt
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        /// <summary>
        /// Creates a colored vertex with no normal
        /// </summary>
        public VertexPcnt(Vector3 position, Color color)
            : this(position, color, Vector3.Zero, Vector2.Zero)
        {
        }

        /// <summary>
        /// Creates a white vertex, so the effect's diffuse color shows
        /// </summary>
        public VertexPcnt(Vector3 position, Vector3 normal)
            : this(position, Color.White, normal, Vector2.Zero)
        {
        }

        public VertexPcnt(Vector3 position, Color color, Vector3 normal, Vector2 texture)
        {
            Position = position;
            Color = color;
            Normal = normal;
            TextureCoordinate = texture;
        }
    }
}
