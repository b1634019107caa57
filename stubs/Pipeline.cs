// Stand-in for the XNA Game Studio 4.0 content pipeline (Microsoft.Xna.Framework.Content.Pipeline):
// the content types and the model processor that a project's own processor builds on, an importer for
// Wavefront .obj files, and the BuildContent MSBuild task that Microsoft.Xna.ContentPipeline.targets
// runs. The .xnb it writes is this stand-in's own format, read by ContentManager (Content.cs).
// See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace Microsoft.Xna.Framework.Content.Pipeline
{
    /// <summary>
    /// Empty here; XNA's context is abstract and gives processors members such as Logger,
    /// TargetPlatform and Parameters.
    /// </summary>
    public class ContentProcessorContext
    {
    }

    public interface IContentProcessor
    {
        object Process(object input, ContentProcessorContext context);
    }

    public abstract class ContentProcessor<TInput, TOutput> : IContentProcessor
    {
        public abstract TOutput Process(TInput input, ContentProcessorContext context);

        object IContentProcessor.Process(object input, ContentProcessorContext context)
        {
            return Process((TInput)input, context);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProcessorAttribute : Attribute
    {
        public string DisplayName { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Content.Pipeline.Graphics
{
    public class NodeContent
    {
        public NodeContent()
        {
            Transform = Matrix.Identity;
            Children = new List<NodeContent>();
        }

        public NodeContent Parent { get; private set; }
        public Matrix Transform { get; set; }
        /// <summary>
        /// A plain list, so a node added through Children gets no Parent and only AddChild sets it;
        /// XNA's NodeContentCollection sets Parent on add.
        /// </summary>
        public List<NodeContent> Children { get; private set; }

        public Matrix AbsoluteTransform
        {
            get { return Parent == null ? Transform : Transform * Parent.AbsoluteTransform; }
        }

        internal void AddChild(NodeContent child)
        {
            child.Parent = this;
            Children.Add(child);
        }
    }

    public class VertexContent
    {
        public VertexContent()
        {
            Positions = new List<Vector3>();
            Normals = new List<Vector3>();
        }

        /// <summary>The position of each vertex.</summary>
        public List<Vector3> Positions { get; private set; }
        /// <summary>
        /// XNA's VertexContent has no Normals list: it keeps PositionIndices into
        /// MeshContent.Positions and holds normals in its Channels.
        /// </summary>
        public List<Vector3> Normals { get; private set; }
    }

    public class GeometryContent
    {
        public GeometryContent()
        {
            Vertices = new VertexContent();
            Indices = new List<int>();
        }

        public VertexContent Vertices { get; private set; }
        /// <summary>Three vertex indices a triangle.</summary>
        public List<int> Indices { get; private set; }
    }

    public class MeshContent : NodeContent
    {
        public MeshContent() { Geometry = new List<GeometryContent>(); }

        public List<GeometryContent> Geometry { get; private set; }
    }

    /// <summary>Reads a Wavefront .obj file: v, vn and f lines; a polygon is split into a fan.</summary>
    internal static class ObjImporter
    {
        public static NodeContent Import(string filename)
        {
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var mesh = new MeshContent();
            var geometry = new GeometryContent();
            int lineNumber = 0;
            foreach (string line in File.ReadAllLines(filename))
            {
                lineNumber++;
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                try
                {
                    if (parts[0] == "v")
                        positions.Add(ParseVector(parts));
                    else if (parts[0] == "vn")
                        normals.Add(ParseVector(parts));
                    else if (parts[0] == "f")
                        AddFace(parts, positions, normals, geometry);
                }
                catch (Exception ex)
                {
                    throw new InvalidDataException(filename + "(" + lineNumber + "): " + ex.Message, ex);
                }
            }
            if (geometry.Indices.Count == 0)
                throw new InvalidDataException(filename + ": the file holds no faces.");
            mesh.Geometry.Add(geometry);
            var root = new NodeContent();
            root.AddChild(mesh);
            return root;
        }

        static Vector3 ParseVector(string[] parts)
        {
            return new Vector3(ParseFloat(parts[1]), ParseFloat(parts[2]), ParseFloat(parts[3]));
        }

        static float ParseFloat(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static int ParseIndex(string text, int count)
        {
            int index = int.Parse(text, CultureInfo.InvariantCulture);
            index = index < 0 ? count + index : index - 1;
            if (index < 0 || index >= count)
                throw new InvalidDataException("index " + text + " is out of range.");
            return index;
        }

        static void AddFace(string[] parts, List<Vector3> positions, List<Vector3> normals, GeometryContent geometry)
        {
            if (parts.Length < 4)
                throw new InvalidDataException("a face needs three vertices.");
            var corners = new List<Vector3>();
            var cornerNormals = new List<Vector3?>();
            for (int i = 1; i < parts.Length; i++)
            {
                string[] refs = parts[i].Split('/');
                corners.Add(positions[ParseIndex(refs[0], positions.Count)]);
                cornerNormals.Add(refs.Length > 2 && refs[2].Length > 0 ? normals[ParseIndex(refs[2], normals.Count)] : (Vector3?)null);
            }
            Vector3 faceNormal = Vector3.Cross(corners[1] - corners[0], corners[2] - corners[0]);
            if (faceNormal != Vector3.Zero)
                faceNormal.Normalize();
            int first = geometry.Vertices.Positions.Count;
            for (int i = 0; i < corners.Count; i++)
            {
                geometry.Vertices.Positions.Add(corners[i]);
                geometry.Vertices.Normals.Add(cornerNormals[i] ?? faceNormal);
            }
            for (int i = 1; i + 1 < corners.Count; i++)
            {
                geometry.Indices.Add(first);
                geometry.Indices.Add(first + i);
                geometry.Indices.Add(first + i + 1);
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Content.Pipeline.Processors
{
    [Serializable]
    public class ModelBoneContent
    {
        public int ParentIndex;
        public Matrix Transform;
    }

    [Serializable]
    public class ModelMeshPartContent
    {
        public Vector3[] Positions;
        public Vector3[] Normals;
        public ushort[] Indices;
        public Vector3 DiffuseColor = Vector3.One;
        public Vector3 EmissiveColor;
        public float Alpha = 1;
    }

    [Serializable]
    public class ModelMeshContent
    {
        public int ParentBoneIndex;
        public List<ModelMeshPartContent> MeshParts = new List<ModelMeshPartContent>();
    }

    [Serializable]
    public class ModelContent
    {
        public List<ModelBoneContent> Bones = new List<ModelBoneContent>();
        public List<ModelMeshContent> Meshes = new List<ModelMeshContent>();
        public object Tag { get; set; }
    }

    /// <summary>Turns a node tree into a model: a bone a node, a mesh a MeshContent, a part a GeometryContent.</summary>
    [ContentProcessor(DisplayName = "Model")]
    public class ModelProcessor : ContentProcessor<NodeContent, ModelContent>
    {
        /// <summary>
        /// Takes no processor parameters; XNA's ModelProcessor can also scale, rotate and generate
        /// tangent frames, as its Scale, RotationX and GenerateTangentFrames parameters ask.
        /// </summary>
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            var model = new ModelContent();
            AddNode(model, input, -1);
            return model;
        }

        static void AddNode(ModelContent model, NodeContent node, int parentIndex)
        {
            int index = model.Bones.Count;
            model.Bones.Add(new ModelBoneContent { ParentIndex = parentIndex, Transform = node.Transform });
            var mesh = node as MeshContent;
            if (mesh != null)
            {
                var meshContent = new ModelMeshContent { ParentBoneIndex = index };
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    var indices = new ushort[geometry.Indices.Count];
                    for (int i = 0; i < indices.Length; i++)
                        indices[i] = checked((ushort)geometry.Indices[i]);
                    // Material colors are never read, so each part keeps DiffuseColor One,
                    // EmissiveColor zero and Alpha 1; XNA's ModelProcessor turns each mesh's
                    // material into an effect.
                    meshContent.MeshParts.Add(new ModelMeshPartContent
                    {
                        Positions = geometry.Vertices.Positions.ToArray(),
                        Normals = geometry.Vertices.Normals.ToArray(),
                        Indices = indices
                    });
                }
                model.Meshes.Add(meshContent);
            }
            foreach (NodeContent child in node.Children)
                AddNode(model, child, index);
        }
    }
}

namespace Microsoft.Xna.Framework.Content.Pipeline.Tasks
{
    /// <summary>
    /// Builds each source asset: imports it, runs the processor that its Processor metadata names
    /// (looked up by name in the PipelineAssemblies and in this assembly), and writes Name.xnb into
    /// OutputDirectory. A failure is logged as an MSBuild error.
    /// </summary>
    public class BuildContent : Task
    {
        [Required]
        public ITaskItem[] SourceAssets { get; set; }

        public ITaskItem[] PipelineAssemblies { get; set; }

        [Required]
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Rebuilds every asset on each run, with no cache or timestamp check and no TargetPlatform
        /// or TargetProfile inputs, unlike XNA's incremental BuildContent task.
        /// </summary>
        public override bool Execute()
        {
            foreach (ITaskItem asset in SourceAssets)
            {
                try
                {
                    BuildAsset(asset);
                }
                catch (Exception ex)
                {
                    Log.LogError(asset.ItemSpec + ": " + ex.Message);
                }
            }
            return !Log.HasLoggedErrors;
        }

        void BuildAsset(ITaskItem asset)
        {
            string file = asset.GetMetadata("FullPath");
            string importer = asset.GetMetadata("Importer");
            // Only .obj files get through; XNA's standard importers such as FbxImporter and
            // XImporter are not here, so naming one fails on the next check.
            if (importer.Length == 0 && !string.Equals(Path.GetExtension(file), ".obj", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("there is no importer for files of type \"" + Path.GetExtension(file) + "\".");
            if (importer.Length > 0 && importer != "ObjImporter")
                throw new InvalidDataException("cannot find the importer \"" + importer + "\".");

            string processorName = asset.GetMetadata("Processor");
            IContentProcessor processor = FindProcessor(processorName.Length == 0 ? "ModelProcessor" : processorName);
            object output = processor.Process(ObjImporter.Import(file), new ContentProcessorContext());

            string name = asset.GetMetadata("Name");
            if (name.Length == 0)
                name = Path.GetFileNameWithoutExtension(file);
            Directory.CreateDirectory(OutputDirectory);
            using (var stream = File.Create(Path.Combine(OutputDirectory, name + ".xnb")))
            {
                var writer = new BinaryWriter(stream);
                writer.Write(ContentManager.Magic.ToCharArray());
                writer.Flush();
                new BinaryFormatter().Serialize(stream, output);
            }
        }

        IContentProcessor FindProcessor(string name)
        {
            var assemblies = new List<Assembly> { typeof(BuildContent).Assembly };
            if (PipelineAssemblies != null)
                foreach (ITaskItem item in PipelineAssemblies)
                    assemblies.Add(Assembly.LoadFrom(item.GetMetadata("FullPath")));
            foreach (Assembly assembly in assemblies)
                foreach (Type type in assembly.GetTypes())
                    if (type.Name == name && !type.IsAbstract && typeof(IContentProcessor).IsAssignableFrom(type))
                        return (IContentProcessor)Activator.CreateInstance(type);
            throw new InvalidOperationException("cannot find the content processor \"" + name + "\".");
        }
    }
}
