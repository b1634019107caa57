/*
 * Declares the contracts for an XNA-based 3D scene: a scene owns a device, a BasicEffect and a
 * collection of scene objects, and each node carries local and absolute transforms, a parent and a
 * list of satellites. Connections are nodes themselves that join a source node to a target. A
 * static holder shares the content manager, root scene, camera and render control. Enums name
 * primitive shapes, directions, anchors and alignment.
 */
using System;
using System.Collections.Generic;
using Poly2Tri;

namespace App.Cameras
{
    /// <summary>
    /// Because it extends ISceneNode, a connection can be placed, drawn and compared like any other
    /// node; Source and Target name the two nodes it joins.
    /// </summary>
    public interface ISceneConnection : System.IComparable<ISceneNode>, ISceneNode, System.IEquatable<ISceneNode>
    {
        AnchorKind Anchor { get; set; }
        CompassDirection Direction { get; set; }
        ISceneNode Source { get; set; }
        ISceneNode Target { get; set; }
    }
    /// <summary>
    /// Only None is declared, which is also the value an unset AnchorKind field holds, since enum
    /// fields default to zero.
    /// </summary>
    public enum AnchorKind
    {
        None = 0
    }
    /// <summary>
    /// The kinds that IScene.AddPrimitive accepts, numbered 0 to 6 roughly in order of dimension,
    /// from Point up to the solids Sphere and Cube.
    /// </summary>
    public enum PrimitiveKind
    {
        Point = 0, 
        Line = 1, 
        Triangle = 2, 
        Quad = 3, 
        Circle = 4, 
        Sphere = 5, 
        Cube = 6
    }
    /// <summary>
    /// Values step clockwise from North at 0, so the opposite direction is (value + 2) % 4; for
    /// example, East 1 gives 3, West.
    /// </summary>
    public enum CompassDirection
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3
    }
    /// <summary>
    /// Local values (Location, Pivot, Angle, PivotAngle, Scale) are settable, but their absolute
    /// counterparts and both transform matrices are read-only. Callers therefore change a node only
    /// through the local setters.
    /// </summary>
    public interface ISceneNode : System.IComparable<ISceneNode>, System.IEquatable<ISceneNode>
    {
        string Id { get; }
        string Name { get; set; }
        string Tag { get; set; }
        bool IsTransparent { get; }
        bool IsSelected { get; }
        bool IsSelectable { get; set; }
        bool IsVisible { get; set; }
        Microsoft.Xna.Framework.Vector3 AbsoluteLocation { get; }
        Microsoft.Xna.Framework.Vector3 Location { get; set; }
        Microsoft.Xna.Framework.Vector3 Pivot { get; set; }
        Microsoft.Xna.Framework.Vector3 AbsolutePivot { get; }
        Microsoft.Xna.Framework.Vector3 Angle { get; set; }
        Microsoft.Xna.Framework.Vector3 PivotAngle { get; set; }
        Microsoft.Xna.Framework.Matrix AbsoluteTransform { get; }
        Microsoft.Xna.Framework.Vector3 AbsoluteAngle { get; }
        Microsoft.Xna.Framework.Vector3 AbsoluteScale { get; }
        Microsoft.Xna.Framework.Vector3 Scale { get; set; }
        Microsoft.Xna.Framework.Matrix LocalTransform { get; }
        /// <summary>
        /// Parent and Satellites let a node reference both the node above it and the nodes below
        /// it.
        /// </summary>
        ISceneNode Parent { get; set; }
        Microsoft.Xna.Framework.Color Color { get; set; }
        ISceneNodeList Satellites { get; set; }
        int Transparency { get; set; }
        bool WireFrame { get; set; }
        /// <summary>
        /// The indexer reads and writes properties by name as object, so callers must cast what
        /// they read and pass values of the type each property expects.
        /// </summary>
        object this[string propName] { get; set; }
        void LoadContent(Microsoft.Xna.Framework.Graphics.GraphicsDevice device);
        void ApplyEffect(Microsoft.Xna.Framework.Graphics.BasicEffect effect);
        void Draw(Microsoft.Xna.Framework.Graphics.BasicEffect effect);
        void DrawSelection(Microsoft.Xna.Framework.Graphics.BasicEffect effect);
        float GetDepthAt(Microsoft.Xna.Framework.Graphics.BasicEffect effect, Int32 x, Int32 y);
        Microsoft.Xna.Framework.BoundingBox GetBounds(Boolean includeSatellites, Boolean multiplyTransform = true);
        /// <summary>
        /// One overload takes a path with a flag for whether it names a resource; the other takes
        /// an already loaded System.Drawing.Image.
        /// </summary>
        void SetImage(String imagePath, Boolean isResource);
        void SetImage(System.Drawing.Image image);
    }
    /// <summary>
    /// Internal, so unlike the other interfaces here it is visible only within this assembly.
    /// </summary>
    internal interface IRenderable
    {
        void Render();
    }
    /// <summary>
    /// The four background corners are separate colour properties. AddPrimitive takes a
    /// PrimitiveKind plus a select flag.
    /// </summary>
    public interface IScene
    {
        Microsoft.Xna.Framework.Graphics.GraphicsDevice Device { get; set; }
        Microsoft.Xna.Framework.Graphics.BasicEffect Effect { get; set; }
        RenderHost Host { get; set; }
        ArcballCamera ArcBall { get; }
        Microsoft.Xna.Framework.Color SelectionColor { get; set; }
        SceneObjectCollection SceneObjects { get; set; }
        Microsoft.Xna.Framework.Color ColorBackgroundTopLeft { get; set; }
        Microsoft.Xna.Framework.Color ColorBackgroundTopRight { get; set; }
        Microsoft.Xna.Framework.Color ColorBackgroundBottomLeft { get; set; }
        Microsoft.Xna.Framework.Color ColorBackgroundBottomRight { get; set; }
        bool AnimateSelection { get; set; }
        bool Background { get; set; }
        Microsoft.Xna.Framework.Matrix WorldMatrix { get; set; }
        Boolean Initialize(Microsoft.Xna.Framework.Graphics.GraphicsDevice device);
        void Render();
        void SetAnimation(Boolean enabled);
        void Update();
        Microsoft.Xna.Framework.BoundingBox GetBounds();
        void Clear();
        void Merge(IScene other);
        void AddPrimitive(PrimitiveKind kind, Boolean select);
    }
    /// <summary>
    /// A static holder for Environment level variables.
    /// </summary>
    public static class SceneGlobals
    {
        /// <summary>
        /// Static access to XNA Content Manager 
        /// </summary>
        public static Microsoft.Xna.Framework.Content.ContentManager Content;
        /// <summary>
        /// Scene root
        /// </summary>
        public static IScene Root;
        /// <summary>
        /// Arc Ball Object
        /// </summary>
        public static ArcballCamera Camera;
        /// <summary>
        /// Visual Window Handle
        /// </summary>
        public static System.Windows.Forms.Control RenderControl;
    }
    /// <summary>
    /// Horizontal and vertical values share one sequence from 0 to 4, so they cannot be combined as
    /// flags: Center 1 | Right 2 gives 3, which is Top.
    /// </summary>
    public enum Alignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Top = 3,
        Bottom = 4
    }
}
