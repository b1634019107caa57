/*
 * Tests that an imported Wavefront OBJ cube sits in the scene with the right bounds, can be picked
 * and survives XML serialization, and that a malformed OBJ makes the content build return an
 * error. Each test instance gets its own temporary folder, created in the constructor and deleted
 * with its contents in Dispose after the base window is disposed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using App.Cameras;
using Microsoft.Xna.Framework;
using MileNia.GaltaRa.Geometric;
using Xunit;

namespace MileNia.GaltaRa.Tests
{
    public class ModelImportTests : SceneWindow
    {
        /// <summary>
        /// Eight corners at ±1 and six quad faces using 1-based vertex indices make a 2-unit cube
        /// centred on the origin.
        /// </summary>
        private const string Cube = "v -1 -1 -1\nv 1 -1 -1\nv 1 1 -1\nv -1 1 -1\nv -1 -1 1\nv 1 -1 1\nv 1 1 1\nv -1 1 1\n" +
            "f 1 4 3 2\nf 5 6 7 8\nf 1 2 6 5\nf 2 3 7 6\nf 3 4 8 7\nf 4 1 5 8\n";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ModelImportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public override void Dispose()
        {
            base.Dispose();
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void AnImportedObjModelHasTheFilesBoundsAtItsLocationAndIsPicked()
        {
            string file = Write("cube.obj", Cube);

            Model model = Model.ImportModel("cube", new Vector3(2, 0, 0), file, "Imported" + Constants.Backslash, true);

            Assert.NotNull(model);
            Scene.SceneObjects.Add(model);
            Paint();
            BoundingBox bounds = model.GetBounds(false, true);
            // Imported at (2,0,0), the cube's ±1 extent shifts by 2 in x; its six quads split into
            // 12 triangles, giving 36 positions.
            Assert.Equal(new Vector3(1, -1, -1), bounds.Min);
            Assert.Equal(new Vector3(3, 1, 1), bounds.Max);
            Assert.Equal(36, model.GetVertexPositions(true, false).Length);

            // A left press on the screen projection of the model's centre is expected to select
            // it.
            Mouse("OnMouseDown", MouseButtons.Left, OnScreen(new Vector3(2, 0, 0)));
            Assert.True(model.IsSelected);

            // Round-trips the whole scene through XmlSerializer; the reloaded model keeps its
            // model name and rebuilds the same bounds.
            var serializer = new XmlSerializer(typeof(Scene));
            var text = new StringWriter();
            serializer.Serialize(text, Scene);
            var copy = (Model)((Scene)serializer.Deserialize(new StringReader(text.ToString()))).SceneObjects["cube"];
            Assert.Equal(model.ModelName, copy.ModelName);
            Assert.Equal(bounds.Max, copy.GetBounds(false, true).Max);
        }

        [Fact]
        public void ABrokenFileIsTheBuildsError()
        {
            // The face refers to vertices 2 and 3 while the file defines only one vertex, so the
            // build is expected to fail with an error naming the file and the out-of-range index.
            string file = Write("broken.obj", "v 0 0 0\nf 1 2 3\n");
            var builder = new ContentBuilder();
            builder.Add(file, "broken", null, Constants.ModelImporter);

            // Build is expected to return the error as text rather than throw.
            string error = builder.Build();

            Assert.Contains("broken.obj", error);
            Assert.Contains("out of range", error);
        }
    }
}
