// Stand-in for XNA Framework 4.0 (Microsoft.Xna.Framework.Content and the Model types of
// Microsoft.Xna.Framework.Graphics): ContentManager reads the .xnb files that the content pipeline
// stand-in writes (Pipeline.cs). See README.md.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager
    {
        internal const string Magic = "XNBw";

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>
        /// Reads RootDirectory/assetName.xnb, a relative root being taken from the program's folder as
        /// XNA does; a SpriteFont needs only the file.
        /// </summary>
        public T Load<T>(string assetName)
        {
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RootDirectory);
            string path = Path.Combine(root, assetName.Replace('\\', '/')) + ".xnb";
            if (!File.Exists(path))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            if (typeof(T) == typeof(SpriteFont))
                return (T)(object)new SpriteFont();
            if (typeof(T) != typeof(Model))
                throw new ContentLoadException("Error loading \"" + assetName + "\". The stand-in reads fonts and models only.");

            ModelContent content;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var reader = new BinaryReader(stream);
                    if (new string(reader.ReadChars(Magic.Length)) != Magic)
                        throw new ContentLoadException("Error loading \"" + assetName + "\". Bad xnb header.");
                    content = (ModelContent)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (ContentLoadException) { throw; }
            catch (Exception ex)
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\". " + ex.Message, ex);
            }
            var service = (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return (T)(object)new Model(service.GraphicsDevice, content);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelBone
    {
        public int Index { get; internal set; }
        public ModelBone Parent { get; internal set; }
        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list) { }
    }

    public sealed class ModelMeshPart
    {
        public Effect Effect { get; set; }
        public VertexBuffer VertexBuffer { get; internal set; }
        public IndexBuffer IndexBuffer { get; internal set; }
        public int VertexOffset { get; internal set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; internal set; }
        public int PrimitiveCount { get; internal set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list) { }
    }

    public sealed class ModelMesh
    {
        public ModelBone ParentBone { get; internal set; }
        public ModelMeshPartCollection MeshParts { get; internal set; }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list) { }
    }

    [Serializable]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
    }

    public sealed class Model
    {
        internal Model(GraphicsDevice device, ModelContent content)
        {
            var bones = new List<ModelBone>();
            foreach (ModelBoneContent b in content.Bones)
                bones.Add(new ModelBone { Index = bones.Count, Transform = b.Transform, Parent = b.ParentIndex < 0 ? null : bones[b.ParentIndex] });
            Bones = new ModelBoneCollection(bones);

            var meshes = new List<ModelMesh>();
            foreach (ModelMeshContent m in content.Meshes)
            {
                var parts = new List<ModelMeshPart>();
                foreach (ModelMeshPartContent p in m.MeshParts)
                {
                    var vertices = new VertexPositionNormalTexture[p.Positions.Length];
                    for (int i = 0; i < vertices.Length; i++)
                        vertices[i] = new VertexPositionNormalTexture { Position = p.Positions[i], Normal = p.Normals[i] };
                    var vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.None);
                    vb.SetData(vertices);
                    var ib = new IndexBuffer(device, typeof(ushort), p.Indices.Length, BufferUsage.None);
                    ib.SetData(p.Indices);
                    var effect = new BasicEffect(device) { DiffuseColor = p.DiffuseColor, EmissiveColor = p.EmissiveColor, Alpha = p.Alpha };
                    effect.EnableDefaultLighting();
                    parts.Add(new ModelMeshPart { Effect = effect, VertexBuffer = vb, IndexBuffer = ib, NumVertices = vertices.Length, PrimitiveCount = p.Indices.Length / 3 });
                }
                meshes.Add(new ModelMesh { ParentBone = bones[m.ParentBoneIndex], MeshParts = new ModelMeshPartCollection(parts) });
            }
            Meshes = new ModelMeshCollection(meshes);
            Tag = content.Tag;
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        public object Tag { get; set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null ? bone.Transform : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
