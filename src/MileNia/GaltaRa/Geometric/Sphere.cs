/*
 * Builds a sphere mesh by latitude and longitude: a bottom pole vertex, rings of vertices between
 * the poles, a top pole vertex, then triangle indices for the bottom fan, the bands between rings
 * and the top fan, handed to CreateBuffers at the end. Changing Radius or Tessellation passes
 * true, the flag the scene collection treats as a request to reload content.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MileNia.GaltaRa;

using System.Xml.Serialization;

namespace MileNia.GaltaRa.Geometric
{
    [Serializable]
    public sealed class Sphere : GeometricObject
    {
        private float _radius;
        private int _tessellation;

        /// <summary>
        /// Parameterless constructor for XmlSerializer; radius and tessellation stay zero until
        /// attributes are read.
        /// </summary>
        public Sphere()
        { }

        public Sphere(String id, float r, int t, Vector3 loc, Color color)
            :base(id)
        {
            // Fields are set directly, so construction raises no change notification.
            _radius = r;
            _tessellation = t;
            _color = color;
            _location = loc;
        }

        [XmlAttribute]
        public float Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                NotifyPropertyChanged(true);
            }
        }

        [XmlAttribute]
        public int Tessellation
        {
            get
            {
                return _tessellation;
            }
            set
            {
                _tessellation = value;
                NotifyPropertyChanged(true);
            }
        }

        public override void LoadContent(GraphicsDevice device)
        {
            base.LoadContent(device);

            if (_tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            // With tessellation 3 there are 3 vertical and 6 horizontal segments: 2 rings of 6
            // vertices plus 2 poles make 14 vertices, and 6 + 12 + 6 = 24 triangles.
            int verticalSegments = _tessellation;
            int horizontalSegments = _tessellation * 2;

            // Start with a single vertex at the bottom of the sphere.
            AddVertex(Vector3.Down * _radius, Vector3.Down);

            // Create rings of vertices at progressively higher latitudes.
            for (int i = 0; i < (verticalSegments - 1); i++)
            {
                // Ring i sits at latitude (i+1)π/t − π/2, skipping both poles; for t = 3 the two
                // rings are at −π/6 and π/6.
                float latitude = ((i + 1) * MathHelper.Pi / verticalSegments) - MathHelper.PiOver2;

                float sinLatitude = (float)Math.Sin(latitude);
                float cosLatitude = (float)Math.Cos(latitude);

                for (int j = 0; j < horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;
                    float x = (float)Math.Cos(longitude) * cosLatitude;
                    float z = (float)Math.Sin(longitude) * cosLatitude;

                    // A unit-sphere point serves as the normal and, scaled by the radius, as the
                    // position.
                    Vector3 p = new Vector3(x, sinLatitude, z);

                    AddVertex(p * _radius, p);
                }
            }

            // Finish with a single vertex at the top of the sphere.
            AddVertex(Vector3.Up * _radius, Vector3.Up);

            // Create a fan connecting the bottom vertex to the bottom latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                AddIndex(0);
                // Vertex 0 is the bottom pole and the first ring occupies 1..horizontalSegments;
                // the modulo wraps the last triangle back to vertex 1, closing the seam.
                AddIndex(1 + (i + 1) % horizontalSegments);
                AddIndex(1 + i);                
            }

            // Fill the sphere body with triangles joining each pair of latitude rings.
            for (int i = 0; i < verticalSegments - 2; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int nextI = i + 1;
                    int nextJ = (j + 1) % horizontalSegments;

                    // Ring i starts at 1 + i × horizontalSegments; each cell between rings i and
                    // i+1 splits into two triangles sharing the edge from (i, nextJ) to (i+1, j).
                    AddIndex(1 + i * horizontalSegments + j);
                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);

                    AddIndex(1 + i * horizontalSegments + nextJ); 
                    AddIndex(1 + nextI * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);
                }
            }

            // Create a fan connecting the top vertex to the top latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                // Indices count back from CurrentVertex: CurrentVertex − 1 serves as the top pole
                // and CurrentVertex − 2 − k walks the last ring.
                AddIndex(CurrentVertex - 1);
                AddIndex(CurrentVertex - 2 - (i + 1) % horizontalSegments);
                AddIndex(CurrentVertex - 2 - i);
            }

            // We're done. Copy everything into the mesh.
            CreateBuffers(_device);
        }
    }
}
