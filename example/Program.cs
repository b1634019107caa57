using System;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Cameras;
using Microsoft.Xna.Framework;
using MileNia.GaltaRa.Geometric;

namespace Example
{
    /// <summary>
    /// A window whose RenderHost shows a small scene
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();

            Form form = new Form { Text = "Scene", Width = 800, Height = 600 };
            RenderHost host = new RenderHost { Dock = DockStyle.Fill };
            form.Controls.Add(host);
            form.Load += (sender, e) => Populate(host);

            Application.Run(form);
        }

        private static void Populate(RenderHost host)
        {
            var objects = host.Scene.SceneObjects;
            objects.Add(new AxisGizmo());
            objects.Add(new Box("Box", new Vector3(-4, 1, 0), new Vector3(2, 2, 2), Color.Orange));
            objects.Add(new Sphere("Sphere", 1.5f, 16, new Vector3(4, 1.5f, 0), Color.Red));
            objects.Add(new Pipe("Pipe", new List<Vector3> { new Vector3(-6, 0, 4), new Vector3(0, 3, 4), new Vector3(6, 0, 4) }, 0.3f, Color.Yellow));
            objects.Add(new SmoothCurve("Curve", new List<Vector3> { new Vector3(-6, 0, 7), new Vector3(0, 4, 7), new Vector3(6, 0, 7) }, Color.Blue, 8));

            GapWall wall = new GapWall("Wall", new List<Vector3> { new Vector3(-5, -3, 0), new Vector3(5, -3, 0), new Vector3(5, -2.8f, 0), new Vector3(-5, -2.8f, 0) }, 3);
            objects.Add(wall);
            Box door = new Box("Door", new Vector3(0, -2.9f, 1), new Vector3(2, 1, 2), Color.Gray);
            wall.AddGap(new Gap(door, new List<Vector3> { new Vector3(-1, -0.5f, 0), new Vector3(1, -0.5f, 0), new Vector3(1, 0.5f, 0), new Vector3(-1, 0.5f, 0) }), true);

            host.Scene.Background = true;
            host.Scene.AddPrimitive(PrimitiveKind.Point, true);
        }
    }
}
