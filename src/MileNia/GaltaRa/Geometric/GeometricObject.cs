using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;
using System.Xml.Serialization;
using MileNia.GaltaRa.Types;
using App.Cameras;

namespace MileNia.GaltaRa.Geometric
{
    /// <summary>
    /// Geometric object base class
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Model))]
    [XmlInclude(typeof(Box))]
    [XmlInclude(typeof(Pipe))]
    [XmlInclude(typeof(SmoothCurve))]
    [XmlInclude(typeof(Loft))]
    [XmlInclude(typeof(Sphere))]
    [XmlInclude(typeof(Line))]
    [XmlInclude(typeof(GapWall))]
    public class GeometricObject : SceneObject
    {
        /// <summary>
        /// The vertex buffer
        /// </summary>
        protected VertexBuffer _vertexBuffer;

        /// <summary>
        /// The index buffer
        /// </summary>
        protected IndexBuffer _indexBuffer;
        
        /// <summary>
        /// The bounding box
        /// </summary>
        protected BoundingBox _boundingBox;
        
        /// <summary>
        /// Vertex data list
        /// </summary>
        protected List<VertexPcnt> _vertices = new List<VertexPcnt>();
        
        /// <summary>
        /// Index data list
        /// </summary>
        protected List<ushort> _indices = new List<ushort>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public GeometricObject()
        {
        }

        /// <summary>
        /// Create a new GeometricObject with the specified unique id
        /// </summary>
        /// <param name="id"></param>
        public GeometricObject(string id)
        {
            _id = id;
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~GeometricObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// To avoid lack of control, we enforce the disposal of vertex and index buffers
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The buffers are already released, so the finalizer has no work left.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// To avoid lack of control, we enforce the disposal of vertex and index buffers
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // From the finalizer the buffers are left alone. They are released only through
            // Dispose().
            if (!disposing)
                return;

            if (_vertexBuffer != null)
                _vertexBuffer.Dispose();

            if (_indexBuffer != null)
                _indexBuffer.Dispose();
        }

        /// <summary>
        /// Gets the current vertex index
        /// </summary>
        protected int CurrentVertex { get { return _vertices.Count; } }

        /// <summary>
        /// Loads the content and clears the vertex and index data
        /// <param name="device">graphics device</param>
        /// </summary>
        public override void LoadContent(GraphicsDevice device)
        {
            base.LoadContent(device);

            // Clearing after the base call means a reload rebuilds the data instead of appending
            // to the old vertices and indices.
            _indices.Clear();
            _vertices.Clear();
        }

        /// <summary>
        /// Draws the geometric object
        /// </summary>
        /// <param name="effect">the basic effect</param>
        public override void Draw(BasicEffect effect)
        {
            ApplyEffect(effect);

            // bind buffers and primitives
            _device.SetVertexBuffer(_vertexBuffer);
            _device.Indices = _indexBuffer;
            
            // draw the primitives
            int primitives = _indices.Count / 3;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                _device.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                              0, 0,
                                              _vertices.Count,
                                              0,
                                              primitives);
            }

            // Selection is drawn after the object so it appears over it.
            DrawSelection(effect);
        }

        /// <summary>
        /// Intersect this object against a ray, need specify the point position on screen and the viewport
        /// </summary>
        /// <param name="effect">the basic effect</param>
        /// <param name="cursorx">position x on screen</param>
        /// <param name="cursory">position y on screen</param>
        /// <returns>distance to the object</returns>
        public override float GetDepthAt(BasicEffect effect, int cursorx, int cursory)
        {
            _effect = effect;

            // Depth 0 and 1 map to the near and far planes because MinDepth is 0 and MaxDepth is
            // 1.
            Vector3 nearPoint = new Vector3(cursorx, cursory, 0);
            Vector3 farPoint = new Vector3(cursorx, cursory, 1);

            // unproject the near and far plane vector into world space
            Viewport viewport = new Viewport();
            viewport.X = 0;
            viewport.Y = 0;
            // The viewport must match the render control's client area so that cursor pixels
            // unproject to the right ray.
            viewport.Width = SceneGlobals.RenderControl.ClientSize.Width;
            viewport.Height = SceneGlobals.RenderControl.ClientSize.Height;
            viewport.MinDepth = 0;
            viewport.MaxDepth = 1;
            
            // Identity is used here because the object's own transform is removed later through
            // the inverse matrix.
            nearPoint = viewport.Unproject(nearPoint, _effect.Projection, _effect.View, Matrix.Identity);
            farPoint = viewport.Unproject(farPoint, _effect.Projection, _effect.View, Matrix.Identity);

            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();
            
            Ray ray = new Ray(nearPoint, direction);
            // Rather than transforming every vertex into world space, the ray is moved into object
            // space by inverting the object's full world transform.
            Matrix inverse = Matrix.Invert(AbsoluteTransform * effect.World);

            // transform back into object space
            ray.Direction = Vector3.TransformNormal(ray.Direction, inverse);
            ray.Position = Vector3.Transform(ray.Position, inverse);

            // intersect against the object's bounding box first
            float? hit = ray.Intersects(_boundingBox);
            // The box test is a cheap early reject, and -1 means no hit.
            if (!hit.HasValue)
                return -1.0f;

            // perform precise check with ray triangles intersection
            Vector3[] vertices = GetVertexPositions(true, false);
            float? intersects = null;

            // The i + 2 bound skips a trailing incomplete triangle if the index count is not a
            // multiple of three.
            for (int i = 0; i + 2 < vertices.Length; i += 3)
            {
                float? tmp;
                GeometryHelper.RayIntersectsTriangle(ref ray, ref vertices[i], ref vertices[i + 1], ref vertices[i + 2], out tmp);
                
                if (!tmp.HasValue)
                    continue;

                // Only the nearest hit is kept, so the triangle facing the camera wins over ones
                // behind it.
                if (intersects.HasValue && tmp >= intersects)
                    continue;

                intersects = tmp;
            }

            if (intersects.HasValue)
                return intersects.Value;

            return -1.0f;
        }

        /// <summary>
        /// Gets the bounding box
        /// </summary>
        /// <param name="includeSatellites">true to account its satellites</param>
        /// <param name="multiplyTransform">true to multiple transform or false to ignore it</param>
        /// <returns>the bounding box</returns>
        public override BoundingBox GetBounds(bool includeSatellites, bool multiplyTransform = true)
        {
            BoundingBox boundingBox;
            if (multiplyTransform)
            {
                // All eight corners are transformed, so a rotated or mirrored object keeps a box
                // that holds it.
                boundingBox = BoundingBox.CreateFromPoints(_boundingBox.GetCorners().Select(corner => Vector3.Transform(corner, AbsoluteTransform)));
            }
            else
            {
                boundingBox = _boundingBox;
            }
   
            if (includeSatellites)
            {
                foreach (var element in Satellites)
                {
                    var obj = element as ISceneNode;
                    if (obj == null)
                        continue;

                    if (!obj.IsVisible)
                        continue;

                    // Satellites are asked with includeSatellites true, so nested satellites are
                    // merged too. Invisible ones and non-ISceneNode entries add nothing.
                    boundingBox = BoundingBox.CreateMerged(boundingBox, obj.GetBounds(true, multiplyTransform));
                }
            }

            return boundingBox;
        }

        /// <summary>
        /// Add a vertex index
        /// </summary>
        /// <param name="vertexId">vertex id</param>
        protected void AddIndex(int vertexId)
        {
            // Indices are stored as 16-bit values, so a vertex id above 65535 cannot be
            // represented and is rejected rather than wrapped.
            if (vertexId > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("Vertex buffer is over maximum size, please use multiple geometries");

            _indices.Add((ushort)vertexId);
        }

        /// <summary>
        /// Add a vertex with position and normal
        /// </summary>
        /// <param name="position">position</param>
        /// <param name="normal">normal</param>
        protected void AddVertex(Vector3 position, Vector3 normal)
        {
            _vertices.Add(new VertexPcnt(position, normal));
        }

        /// <summary>
        /// Add a vertex with position, normal and texture coordinates
        /// </summary>
        /// <param name="position">position</param>
        /// <param name="normal">normal</param>
        /// <param name="texture">texture cooordinates</param>
        protected void AddVertex(Vector3 position, Vector3 normal, Vector2 texture)
        {
            // Textured vertices get a white color, so the color does not tint the texture.
            _vertices.Add(new VertexPcnt(position, Color.White, normal, texture));        
        }

        /// <summary>
        /// Create buffers from the vertex and index data
        /// </summary>
        /// <param name="device">graphic device</param>
        protected void CreateBuffers(GraphicsDevice device)
        {
            // BufferUsage.None keeps the buffer readable, which GetVertexPositions depends on when
            // it calls GetData.
            _vertexBuffer = new VertexBuffer(device, typeof(VertexPcnt), _vertices.Count, BufferUsage.None);
            _vertexBuffer.SetData(_vertices.ToArray());

            _indexBuffer = new IndexBuffer(device, typeof(ushort), _indices.Count, BufferUsage.None);
            _indexBuffer.SetData(_indices.ToArray());

            // The box is built from untransformed positions, so it lives in object space.
            // GetDepthAt tests it there, and GetBounds transforms it.
            _boundingBox = BoundingBox.CreateFromPoints(GetVertexPositions(false, false));
        }

        /// <summary>
        /// Gets vertices
        /// </summary>
        /// <returns></returns>
        public virtual Vector3[] GetVertexPositions(bool triangles, bool multiplyTransform)
        {
            // Positions are read back from the vertex buffer, not from the lists, so this requires
            // CreateBuffers to have run first.
            VertexPcnt[] tmpvertices = new VertexPcnt[_vertexBuffer.VertexCount];
            _vertexBuffer.GetData(tmpvertices);

            if (!triangles)
            {
                Vector3[] vertices = new Vector3[tmpvertices.Length];
                
                for (int i = 0; i < tmpvertices.Length; i++)
                    vertices[i] = multiplyTransform ? Vector3.Transform(tmpvertices[i].Position, AbsoluteTransform) : tmpvertices[i].Position;

                return vertices;
            }

            // expand the triangles from the index data

            UInt16[] indices = new UInt16[_indexBuffer.IndexCount];
            _indexBuffer.GetData(indices);

            Vector3[] triangleVertices = new Vector3[_indexBuffer.IndexCount];
            for (int i = 0; i < indices.Length; i++)
                triangleVertices[i] = multiplyTransform ? Vector3.Transform(tmpvertices[indices[i]].Position, AbsoluteTransform) : tmpvertices[indices[i]].Position;

            return triangleVertices;
        }
    }
}
