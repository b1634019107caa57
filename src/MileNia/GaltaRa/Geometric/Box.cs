/*
 * Builds a lit, optionally textured cuboid on top of GeometricObject's vertex, index and effect
 * handling. The box is centered on its local origin, with edge lengths from Size. GetCorners
 * yields its eight corners, LoadContent turns them into six four-vertex faces of two triangles
 * each, and ContainsPoint tests a point by mapping it back into that local space. Either SetImage
 * overload only records an image, which becomes a Texture2D on the next LoadContent, so it must
 * come first for the texture to show; ApplyEffect then switches texturing on or off.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace MileNia.GaltaRa.Geometric
{
    /// <summary>
    /// 表示为一个盒子（长方体）
    /// 为了更美观正确的显示，长方体内含24个顶点。
    /// </summary>
    [Serializable]
    public sealed class Box : GeometricObject
    {
        #region Protected Variables
        /// <summary>
        /// Full edge lengths; corners sit at plus or minus half of each, so the box is centered on
        /// the local origin.
        /// </summary>
        protected Vector3 _size;
        /// <summary>
        /// Copy of the last image given to SetImage(Image), owned here; LoadContent turns it into
        /// _texture and then disposes it.
        /// </summary>
        private Bitmap _textureBitmap;
        #endregion

        #region Constructor
        public Box()
        {
        }

        public Box(string name, Vector3 location, Vector3 size, Color color)
            : base(name)
        {
            _location = location;
            _color = color;
            _size = size;
        }

        public Box(string name, Vector3 location, Vector3 size, Color color, Vector3 pivotAngle)
            : this(name, location, size, color)
        {
            _pivotAngle = pivotAngle;
        }
        #endregion

        [XmlElement]
        public Vector3 Size
        {
            get { return _size; }
            set
            {
                _size = value;
                NotifyPropertyChanged(true);
            }
        }

        #region Public Methods
        public override void LoadContent(GraphicsDevice device)
        {
            LoadTextureFromFile(device);
            base.LoadContent(device);

            // Indices are offsets from CurrentVertex for the 24 vertices added below: face k uses
            // vertices 4k to 4k+3 as triangles (0,1,2) and (2,3,0), making 36 indices in all.
            AddIndex(CurrentVertex + 0); AddIndex(CurrentVertex + 1); AddIndex(CurrentVertex + 2);
            AddIndex(CurrentVertex + 2); AddIndex(CurrentVertex + 3); AddIndex(CurrentVertex + 0);
            AddIndex(CurrentVertex + 4); AddIndex(CurrentVertex + 5); AddIndex(CurrentVertex + 6);
            AddIndex(CurrentVertex + 6); AddIndex(CurrentVertex + 7); AddIndex(CurrentVertex + 4);
            AddIndex(CurrentVertex + 8); AddIndex(CurrentVertex + 9); AddIndex(CurrentVertex + 10);
            AddIndex(CurrentVertex + 10); AddIndex(CurrentVertex + 11); AddIndex(CurrentVertex + 8);
            AddIndex(CurrentVertex + 12); AddIndex(CurrentVertex + 13); AddIndex(CurrentVertex + 14);
            AddIndex(CurrentVertex + 14); AddIndex(CurrentVertex + 15); AddIndex(CurrentVertex + 12);
            AddIndex(CurrentVertex + 16); AddIndex(CurrentVertex + 17); AddIndex(CurrentVertex + 18);
            AddIndex(CurrentVertex + 18); AddIndex(CurrentVertex + 19); AddIndex(CurrentVertex + 16);
            AddIndex(CurrentVertex + 20); AddIndex(CurrentVertex + 21); AddIndex(CurrentVertex + 22);
            AddIndex(CurrentVertex + 22); AddIndex(CurrentVertex + 23); AddIndex(CurrentVertex + 20);

            // Faces below go +Z, -Z, +Y, -Y, -X, +X, since XNA's Backward is +Z and Forward is -Z.
            Vector3[] normals = new Vector3[6]
                        {Vector3.Backward, Vector3.Forward, Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right};
            Vector3[] points = GetCorners();

            // Only the +Z and -Z faces get texture coordinates, from (0,0) at top-left to (1,1) at
            // bottom-right; the -Z face starts at corner 5 so its image is not mirrored when seen
            // from behind.
            var n = normals[0];
            AddVertex(points[0], n, new Vector2(0, 0));
            AddVertex(points[1], n, new Vector2(1, 0));
            AddVertex(points[2], n, new Vector2(1, 1));
            AddVertex(points[3], n, new Vector2(0, 1));
            n = normals[1];
            AddVertex(points[5], n, new Vector2(0, 0));
            AddVertex(points[4], n, new Vector2(1, 0));
            AddVertex(points[7], n, new Vector2(1, 1));
            AddVertex(points[6], n, new Vector2(0, 1));
            n = normals[2];
            AddVertex(points[0], n);
            AddVertex(points[4], n);
            AddVertex(points[5], n);
            AddVertex(points[1], n);
            n = normals[3];
            AddVertex(points[3], n);
            AddVertex(points[2], n);
            AddVertex(points[6], n);
            AddVertex(points[7], n);
            n = normals[4];
            AddVertex(points[4], n);
            AddVertex(points[0], n);
            AddVertex(points[3], n);
            AddVertex(points[7], n);
            n = normals[5];
            AddVertex(points[1], n);
            AddVertex(points[5], n);
            AddVertex(points[6], n);
            AddVertex(points[2], n);

            CreateBuffers(device);
        }

        /// <summary>
        /// 获得长方体的8个顶点坐标。
        /// </summary>
        public Vector3[] GetCorners(bool local = false)
        {
            // Corners 0 to 3 lie on the +Z face as (-X,+Y), (+X,+Y), (+X,-Y), (-X,-Y), and corners
            // 4 to 7 repeat that order at -Z. For Size (2,4,6) half is (1,2,3), so corner 0 is
            // (-1,2,3).
            var vertices = new System.Collections.Generic.List<Vector3>();
            var h = _size/2f;
            var v = new Vector3(-h.X, h.Y, h.Z);
            // Only with local true is each corner moved by LocalTransform; otherwise it stays
            // centered on the origin.
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(h.X, h.Y, h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(h.X, -h.Y, h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(-h.X, -h.Y, h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(-h.X, h.Y, -h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(h.X, h.Y, -h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(h.X, -h.Y, -h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            v = new Vector3(-h.X, -h.Y, -h.Z);
            if (local)
            {
                v = Vector3.Transform(v, LocalTransform);
            }
            vertices.Add(v);
            return vertices.ToArray();
        }

        /// <summary>
        /// 判断指定的点是否位于长方体内（包含边界）。
        /// </summary>
        public bool ContainsPoint(Vector3 location)
        {
            // Bounds come from untransformed corners, giving -h to +h on each axis, while the
            // point is moved into box space by the inverse LocalTransform. With Size (2,4,6) and
            // an identity transform, (1,0,-3) lies on the boundary and counts as inside; (1.1,0,0)
            // does not.
            var vertices = GetCorners();
            var min = Vector3.Min(vertices[0], vertices[4]);
            var max = Vector3.Max(vertices[0], vertices[4]);
            //可能会受到IEEE 754浮点数精度影响。
            location = Vector3.Transform(location, Matrix.Invert(LocalTransform));
            return (location.X >= min.X && location.X <= vertices[1].X) &&
                   (location.Y >= vertices[3].Y && location.Y <= vertices[1].Y) &&
                   (location.Z >= min.Z && location.Z <= max.Z);
        }

        public override void ApplyEffect(BasicEffect ef)
        {
            base.ApplyEffect(ef);
            // Texturing is enabled only once LoadContent has created a texture; LinearClamp keeps
            // sampling at the 0 and 1 edges from wrapping to the opposite side.
            if (_texture != null)
            {
                _effect.TextureEnabled = true;
                _effect.Texture = _texture;
                _device.SamplerStates[0] = SamplerState.LinearClamp;
            }
            else
            {
                _effect.TextureEnabled = false;
            }
        }

        public override void DrawSelection(BasicEffect ef)
        {
            // Texturing is switched off so the selection is drawn without the box's image.
            _effect.TextureEnabled = false;
            base.DrawSelection(ef);
        }

        public override void SetImage(string fileName, bool autoDeleteTexture)
        {
            base.SetImage(fileName, autoDeleteTexture);
            // Clearing _texture makes the next LoadContent read this file, as that branch runs
            // only while _texture is null.
            _textureFile = fileName;
            _autoDeleteTexture = autoDeleteTexture;
            _texture = null;
            NotifyPropertyChanged(true);
        }

        public override void SetImage(Image texture)
        {
            base.SetImage(texture);
            // Any earlier pending copy is released before being replaced; the new Bitmap copies
            // the image, so the caller keeps ownership of its own.
            if (_textureBitmap != null)
                _textureBitmap.Dispose();
            _textureBitmap = new Bitmap(texture);
            const int reduceSize = 1024;
            var maxEdge = Math.Max(_textureBitmap.Size.Width, _textureBitmap.Size.Height);
            // A longer edge over 1024 pixels is scaled down to 1024: 4096 by 2048 gives ratio 0.25
            // and a 1024 by 512 bitmap; the white fill shows through transparent pixels.
            if (maxEdge > reduceSize)
            {
                var ratio = (float)reduceSize / maxEdge;
                var destTexture = new Bitmap((int)(_textureBitmap.Width * ratio), (int)(_textureBitmap.Height * ratio));
                using (var g = Graphics.FromImage(destTexture))
                {
                    g.Clear(System.Drawing.Color.White);
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.DrawImage(_textureBitmap, 0, 0, destTexture.Width, destTexture.Height);
                }
                _textureBitmap.Dispose();
                _textureBitmap = destTexture;
            }
            NotifyPropertyChanged(true);
        }
        #endregion

        #region Private Methods
        private void LoadTextureFromFile(GraphicsDevice device)
        {
            // A file from SetImage(string) wins while no texture exists; otherwise a pending
            // bitmap is used, and with neither the texture is left as it is.
            if(!string.IsNullOrEmpty(_textureFile) && _texture == null)
            {
                // FileMode.Open throws if the file is missing; the using block closes the stream
                // before the file may be deleted.
                using (var fileStream = new FileStream(_textureFile, FileMode.Open))
                {
                    _texture = Texture2D.FromStream(device, fileStream);
                }
                if(_autoDeleteTexture)
                {
                    File.Delete(_textureFile);
                }
            }
            else if (_textureBitmap != null)
            {
                BitmapData bitmapData = null;
                try
                {
                    _texture = new Texture2D(device, _textureBitmap.Width, _textureBitmap.Height, false, SurfaceFormat.Color);
                    bitmapData = _textureBitmap.LockBits(new System.Drawing.Rectangle(0, 0, _textureBitmap.Width, _textureBitmap.Height),
                                                             ImageLockMode.ReadOnly, _textureBitmap.PixelFormat);
                    // Rows are copied with their Stride padding and every four bytes become one
                    // pixel, so the result matches Width by Height only when rows hold exactly
                    // four bytes per pixel.
                    var content = new byte[bitmapData.Height * bitmapData.Stride];
                    Marshal.Copy(bitmapData.Scan0, content, 0, content.Length);
                    var data = new int[(content.Length / 4)];
                    for(var index = 0; index < content.Length; index += 4)
                    {
                        var r = content[index + 0];
                        var g = content[index + 1];
                        var b = content[index + 2];
                        var a = content[index + 3];
                        // Bytes read as r, g, b, a are packed with alpha on top: 10, 20, 30, 255
                        // give 0xFF0A141E.
                        data[index / 4] = a << 24 | r << 16 | g << 8 | b;
                    }
                    _texture.SetData(data);
                    _textureBitmap.UnlockBits(bitmapData);
                    _textureBitmap.Dispose();
                    _textureBitmap = null;
                }
                catch
                {
                    // A half-filled texture is not kept, and the bitmap is unlocked for the next try.
                    if (bitmapData != null)
                        _textureBitmap.UnlockBits(bitmapData);
                    _texture = null;
                    throw;
                }
            }
        }
        #endregion
    }
}
