/*
 * Checks that a scene with nested objects survives XmlSerializer and Merge. The first test fills
 * the live scene, serializes and reloads it, merges the copy back and paints. It then compares
 * every object by Id and clicks one to confirm hit testing still works on the merged objects. The
 * second test feeds XML whose root is not a scene and checks that the live scene keeps its object
 * count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using App.Cameras;
using Microsoft.Xna.Framework;
using MileNia.GaltaRa.Geometric;
using MileNia.GaltaRa.Specific;
using Xunit;

namespace MileNia.GaltaRa.Tests
{
    public class XmlTests : SceneWindow
    {
        /// <summary>
        /// All Ids must differ because the test keys a dictionary on them. The moon, door, left and
        /// right objects sit below other objects, and the lookups by Id rely on the collection
        /// listing them too.
        /// </summary>
        private static void Fill(SceneObjectCollection objects)
        {
            var box = new Box("box", new Vector3(1, 2, 3), new Vector3(2, 2, 2), Color.Orange);
            box.Satellites.Add(new Sphere("moon", 0.5f, 8, new Vector3(0, 3, 0), Color.Red));
            objects.Add(box);
            objects.Add(new Pipe("pipe", new List<Vector3> { new Vector3(0, 0, 0), new Vector3(0, 0, 5), new Vector3(5, 0, 5) }, 0.5f, Color.Yellow));
            var square = new List<Vector3> { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(-1, 1, 0) };
            objects.Add(new Loft("loft", new List<Vector3> { new Vector3(8, 0, 0), new Vector3(8, 6, 0) }, square, Color.Green));
            objects.Add(new SmoothCurve("curve", new List<Vector3> { new Vector3(0, 8, 0), new Vector3(3, 9, 0), new Vector3(6, 8, 0) }, Color.Blue, 4));
            var wall = new GapWall("wall", new List<Vector3> { new Vector3(0, -5, 0), new Vector3(10, -5, 0), new Vector3(10, -4.8f, 0), new Vector3(0, -4.8f, 0) }, 3);
            objects.Add(wall);
            var footprint = new List<Vector3> { new Vector3(-1, -0.5f, 0), new Vector3(1, -0.5f, 0), new Vector3(1, 0.5f, 0), new Vector3(-1, 0.5f, 0) };
            wall.AddGap(new Gap(new Box("door", new Vector3(5, -4.9f, 1), new Vector3(2, 1, 2), Color.Gray), footprint), true);
            var group = new Group("group");
            group.Satellites.Add(new Box("left", new Vector3(-6, 0, 0), Vector3.One, Color.White));
            group.Satellites.Add(new Box("right", new Vector3(-4, 0, 0), Vector3.One, Color.White));
            objects.Add(group);
        }

        [Fact]
        public void ASceneRoundTripsThroughXmlAndMergesIntoTheLiveScene()
        {
            Scene original = Scene;
            Fill(original.SceneObjects);
            original.ColorBackgroundTopLeft = Color.Red;
            original.SelectionColor = Color.Orange;
            original.AnimateSelection = false;
            // Snapshot of the original instances by Id, taken before Merge, so later checks can
            // tell old objects from merged ones.
            Dictionary<string, SceneObject> before = original.SceneObjects.Cast<SceneObject>().ToDictionary(o => o.Id);

            var serializer = new XmlSerializer(typeof(Scene));
            var text = new StringWriter();
            serializer.Serialize(text, original);
            var loaded = (Scene)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(Color.Red, loaded.ColorBackgroundTopLeft);
            Assert.Equal(Color.Orange, loaded.SelectionColor);
            Assert.False(loaded.AnimateSelection);

            original.Merge(loaded);
            Paint();

            Scene live = Scene;
            Assert.Equal(before.Count, live.SceneObjects.Count);
            foreach (SceneObject old in before.Values)
            {
                SceneObject merged = live.SceneObjects[old.Id];
                // Merge must bring in the deserialized instances rather than keep the old ones,
                // while type, location, parent Id and bounds stay equal.
                Assert.NotSame(old, merged);
                Assert.Equal(old.GetType(), merged.GetType());
                Assert.Equal(old.Location, merged.Location);
                // Top-level objects compare as null parents and nested ones by their parent's Id,
                // since the parent objects themselves differ.
                Assert.Equal(old.Parent == null ? null : ((SceneObject)old.Parent).Id, merged.Parent == null ? null : ((SceneObject)merged.Parent).Id);
                Assert.Equal(old.GetBounds(true, true).Min, merged.GetBounds(true, true).Min);
                Assert.Equal(old.GetBounds(true, true).Max, merged.GetBounds(true, true).Max);
            }
            Assert.Equal(((Box)before["door"]).Size, ((Box)live.SceneObjects["door"]).Size);
            var curve = (SmoothCurve)live.SceneObjects["curve"];
            Assert.Equal(((SmoothCurve)before["curve"]).Points, curve.Points);
            // Both values come from the constructors in Fill: smoothness 4 and radius 0.5.
            Assert.Equal(4, curve.Smoothness);
            Assert.Equal(0.5f, ((Pipe)live.SceneObjects["pipe"]).Radius);

            // The point (-6, 0, 0) is the centre of the left box; projecting it with the scene's
            // current matrices gives the pixel to press.
            Mouse("OnMouseDown", MouseButtons.Left, OnScreen(new Vector3(-6, 0, 0)));
            Assert.True(live.SceneObjects["left"].IsSelected);
        }

        [Fact]
        public void AFileThatIsNotASceneFailsAndLeavesTheLiveSceneAsItWas()
        {
            Scene live = Scene;
            Fill(live.SceneObjects);
            int count = live.SceneObjects.Count;

            var serializer = new XmlSerializer(typeof(Scene));
            // XmlSerializer throws InvalidOperationException when the root element is not the one
            // it expects for Scene; the failure comes before any Merge, so the live collection
            // keeps its count.
            Assert.Throws<InvalidOperationException>(() => serializer.Deserialize(new StringReader("<Model><Box /></Model>")));
            Assert.Equal(count, live.SceneObjects.Count);
        }
    }
}
