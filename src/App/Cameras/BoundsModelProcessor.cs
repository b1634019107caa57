using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace App.Cameras
{
    /// <summary>
    /// Model processor that keeps, in the model's Tag, the bounding box of all vertices and every
    /// triangle's three positions, in order, for the bounds and the picking of a Model.
    /// </summary>
    [ContentProcessor(DisplayName = "Bounds Model Processor")]
    public class BoundsModelProcessor : ModelProcessor
    {
        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            ModelContent model = base.Process(input, context);

            List<Vector3> points = new List<Vector3>();
            AddTriangles(input, points);

            model.Tag = new Dictionary<string, object>
            {
                { Constants.BoundingBox, BoundingBox.CreateFromPoints(points) },
                { Constants.BoundingPts, points.ToArray() }
            };
            return model;
        }

        private static void AddTriangles(NodeContent node, List<Vector3> points)
        {
            MeshContent mesh = node as MeshContent;
            if (mesh != null)
            {
                foreach (GeometryContent geometry in mesh.Geometry)
                    foreach (int index in geometry.Indices)
                        points.Add(Vector3.Transform(geometry.Vertices.Positions[index], mesh.AbsoluteTransform));
            }

            foreach (NodeContent child in node.Children)
                AddTriangles(child, points);
        }
    }
}
