// Stand-in for XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics): a renderer that keeps its states,
// viewport, buffers and effect values and counts what it is asked to draw, but draws nothing.
// See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum GraphicsProfile { Reach, HiDef }
    public enum GraphicsDeviceStatus { Normal, Lost, NotReset }
    public enum PrimitiveType { TriangleList, LineList }
    public enum BufferUsage { None }
    public enum SurfaceFormat { Color }
    public enum FillMode { Solid, WireFrame }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public sealed class GraphicsAdapter
    {
        public static GraphicsAdapter DefaultAdapter { get { return new GraphicsAdapter(); } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
        public bool IsFullScreen { get; set; }
    }

    [Serializable]
    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinDepth;
        public float MaxDepth;

        public Viewport(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height; MinDepth = 0; MaxDepth = 1;
        }

        public float AspectRatio
        {
            get { return Width != 0 && Height != 0 ? Width / (float)Height : 0; }
        }

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = world * view * projection;
            Vector3 v = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            v /= w;
            return new Vector3((v.X + 1) * 0.5f * Width + X, (-v.Y + 1) * 0.5f * Height + Y, v.Z * (MaxDepth - MinDepth) + MinDepth);
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = Matrix.Invert(world * view * projection);
            source.X = (source.X - X) / Width * 2 - 1;
            source.Y = -((source.Y - Y) / Height * 2 - 1);
            source.Z = (source.Z - MinDepth) / (MaxDepth - MinDepth);
            Vector3 v = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            return v / w;
        }
    }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState();
        public static readonly BlendState AlphaBlend = new BlendState();
    }

    public class DepthStencilState
    {
        public bool DepthBufferWriteEnable { get; set; }
    }

    public class RasterizerState
    {
        public float DepthBias { get; set; }
        public float SlopeScaleDepthBias { get; set; }
        public bool ScissorTestEnable { get; set; }
        public bool MultiSampleAntiAlias { get; set; }
        public FillMode FillMode { get; set; }
    }

    public class SamplerState
    {
        public static readonly SamplerState LinearClamp = new SamplerState();
    }

    public sealed class SamplerStateCollection
    {
        readonly SamplerState[] _states = new SamplerState[16];

        public SamplerState this[int index]
        {
            get { return _states[index]; }
            set { _states[index] = value; }
        }
    }

    public class GraphicsDevice : IDisposable
    {
        /// <summary>
        /// The adapter and profile are ignored, and BlendState, DepthStencilState and
        /// RasterizerState start null. XNA checks the profile against the adapter and starts the
        /// device with the Opaque, Default and CullCounterClockwise states.
        /// </summary>
        public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile, PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            SamplerStates = new SamplerStateCollection();
            SetViewportTo(presentationParameters);
        }

        public event EventHandler<EventArgs> DeviceReset;

        public PresentationParameters PresentationParameters { get; private set; }
        /// <summary>
        /// Nothing here ever sets this, so it stays Normal; XNA reports Lost or NotReset when the
        /// device is lost.
        /// </summary>
        public GraphicsDeviceStatus GraphicsDeviceStatus { get; private set; }
        public Viewport Viewport { get; set; }
        public BlendState BlendState { get; set; }
        public DepthStencilState DepthStencilState { get; set; }
        public RasterizerState RasterizerState { get; set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public IndexBuffer Indices { get; set; }
        /// <summary>Stand-in only: the primitives that draw calls have asked for since the device was made.</summary>
        public long PrimitivesDrawn { get; private set; }

        VertexBuffer _vertexBuffer;

        void SetViewportTo(PresentationParameters pp)
        {
            Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
        }

        public void SetVertexBuffer(VertexBuffer vertexBuffer) { _vertexBuffer = vertexBuffer; }
        /// <summary>
        /// The offset is ignored here, unlike XNA, which starts reading vertices at that offset.
        /// </summary>
        public void SetVertexBuffer(VertexBuffer vertexBuffer, int vertexOffset) { _vertexBuffer = vertexBuffer; }

        /// <summary>
        /// Clear and Present do nothing here; in XNA they clear the chosen target and depth buffer,
        /// and show the back buffer.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
            if (_vertexBuffer == null || Indices == null)
                throw new InvalidOperationException("A vertex buffer and an index buffer must be set before drawing indexed primitives.");
            PrimitivesDrawn += primitiveCount;
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            int perPrimitive = primitiveType == PrimitiveType.LineList ? 2 : 3;
            if (vertexData == null || vertexOffset + primitiveCount * perPrimitive > vertexData.Length)
                throw new ArgumentOutOfRangeException("primitiveCount");
            PrimitivesDrawn += primitiveCount;
        }

        public void Present() { }

        /// <summary>
        /// Raises only DeviceReset; XNA also raises DeviceResetting before the reset.
        /// </summary>
        public void Reset(PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            SetViewportTo(presentationParameters);
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispose here neither marks the device as disposed nor raises a Disposing event, as XNA
        /// does.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class GraphicsResource : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }

        public void Dispose() { }
    }

    /// <summary>Keeps what SetData gave and returns it from GetData.</summary>
    public abstract class BufferResource : GraphicsResource
    {
        readonly Array _data;

        protected BufferResource(GraphicsDevice graphicsDevice, Type elementType, int count)
        {
            GraphicsDevice = graphicsDevice;
            _data = Array.CreateInstance(elementType, count);
        }

        protected int Count { get { return _data.Length; } }

        /// <summary>
        /// Copies as many elements as both arrays hold and drops the rest without error, whereas
        /// XNA throws when the data is larger than the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct { Array.Copy(data, _data, Math.Min(data.Length, _data.Length)); }
        public void GetData<T>(T[] data) where T : struct { Array.Copy(_data, data, Math.Min(data.Length, _data.Length)); }
    }

    public class VertexBuffer : BufferResource
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int vertexCount, BufferUsage usage)
            : base(graphicsDevice, vertexType, vertexCount) { }

        public int VertexCount { get { return Count; } }
    }

    public class IndexBuffer : BufferResource
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int indexCount, BufferUsage usage)
            : base(graphicsDevice, indexType, indexCount) { }

        public int IndexCount { get { return Count; } }
    }

    public class Texture2D : GraphicsResource
    {
        Array _data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Keeps a copy without checking its length, whereas XNA throws when the array does not
        /// match the texture's size.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct { _data = (T[])data.Clone(); }

        /// <summary>Reads the image's size; the pixels are not kept, as nothing is drawn.</summary>
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (var image = System.Drawing.Image.FromStream(stream))
                return new Texture2D(graphicsDevice, image.Width, image.Height, false, SurfaceFormat.Color);
        }
    }

    public class SpriteFont
    {
        internal SpriteFont() { }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        /// <summary>
        /// Begin, DrawString and End do nothing and do not check their order; XNA throws when a
        /// Draw or End comes without a Begin, or when Begin is called twice.
        /// </summary>
        public void Begin() { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }
        public void End() { }
    }

    public class DirectionalLight
    {
        public Vector3 Direction { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public bool Enabled { get; set; }

        internal DirectionalLight Copy() { return (DirectionalLight)MemberwiseClone(); }
    }

    public sealed class EffectPass
    {
        /// <summary>
        /// Does nothing here; in XNA it sets the effect's shaders and parameters on the device.
        /// </summary>
        public void Apply() { }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        readonly EffectPass[] _passes = { new EffectPass() };

        public int Count { get { return _passes.Length; } }
        public EffectPass this[int index] { get { return _passes[index]; } }

        public IEnumerator<EffectPass> GetEnumerator() { return ((IEnumerable<EffectPass>)_passes).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class EffectTechnique
    {
        public EffectTechnique() { Passes = new EffectPassCollection(); }

        public EffectPassCollection Passes { get; private set; }
    }

    public class Effect : GraphicsResource
    {
        protected Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
            CurrentTechnique = new EffectTechnique();
        }

        public EffectTechnique CurrentTechnique { get; set; }

        public virtual Effect Clone() { return (Effect)MemberwiseClone(); }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device) : base(device)
        {
            World = View = Projection = Matrix.Identity;
            DiffuseColor = SpecularColor = Vector3.One;
            Alpha = 1;
            SpecularPower = 16;
            DirectionalLight0 = new DirectionalLight { Direction = Vector3.Down, DiffuseColor = Vector3.One, Enabled = true };
            DirectionalLight1 = new DirectionalLight();
            DirectionalLight2 = new DirectionalLight();
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Vector3 EmissiveColor { get; set; }
        public Vector3 SpecularColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public float SpecularPower { get; set; }
        public float Alpha { get; set; }
        public bool LightingEnabled { get; set; }
        public bool PreferPerPixelLighting { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public Texture2D Texture { get; set; }
        public DirectionalLight DirectionalLight0 { get; private set; }
        public DirectionalLight DirectionalLight1 { get; private set; }
        public DirectionalLight DirectionalLight2 { get; private set; }

        /// <summary>A key, a fill and a back light, as XNA's default lighting rig.</summary>
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
            AmbientLightColor = new Vector3(0.05333332f, 0.09882354f, 0.1819608f);
            SetLight(DirectionalLight0, new Vector3(-0.5265408f, -0.5735765f, -0.6275069f), new Vector3(1, 0.9607844f, 0.8078432f), new Vector3(1, 0.9607844f, 0.8078432f));
            SetLight(DirectionalLight1, new Vector3(0.7198464f, 0.3420201f, 0.6040227f), new Vector3(0.9647059f, 0.7607844f, 0.4078432f), Vector3.Zero);
            SetLight(DirectionalLight2, new Vector3(0.4545195f, -0.7660444f, 0.4545195f), new Vector3(0.3231373f, 0.3607844f, 0.3937255f), new Vector3(0.3231373f, 0.3607844f, 0.3937255f));
        }

        static void SetLight(DirectionalLight light, Vector3 direction, Vector3 diffuse, Vector3 specular)
        {
            light.Direction = direction;
            light.DiffuseColor = diffuse;
            light.SpecularColor = specular;
            light.Enabled = true;
        }

        public override Effect Clone()
        {
            var clone = (BasicEffect)base.Clone();
            clone.CurrentTechnique = new EffectTechnique();
            clone.DirectionalLight0 = DirectionalLight0.Copy();
            clone.DirectionalLight1 = DirectionalLight1.Copy();
            clone.DirectionalLight2 = DirectionalLight2.Copy();
            return clone;
        }
    }
}
