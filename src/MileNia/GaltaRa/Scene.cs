/*
 * Keeps a collection of scene objects and draws them with one BasicEffect, seen through an arcball
 * camera that orbits the origin, over an optional four-corner gradient backdrop. Assigning Host
 * subscribes to the control's resize and mouse events, and assigning Device runs Initialize, which
 * builds the effect, camera and lights and hooks the collection's change events. Every change
 * funnels into Update, which only invalidates the host and is suppressed while the _freezeCount
 * nesting counter is positive. Left clicks pick and toggle the nearest object, right drags pan by
 * translating the shared world matrix, and double clicks recentre on an object. Render needs
 * Initialize to have run first, because it uses _device and the effect.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Cameras;
using MileNia.GaltaRa.Geometric;
using MileNia.GaltaRa.Specific;
using ClearOptions = Microsoft.Xna.Framework.Graphics.ClearOptions;

namespace MileNia.GaltaRa {
    [Serializable]
    [XmlRoot]
    public sealed class Scene : IScene {

        /// <summary>
        /// When true, DrawObject totals the vertex positions of every visible GeometricObject and
        /// prints that total divided by three at the top left of the frame.
        /// </summary>
        internal Boolean ShowDebugInfo = false;             // technical and debugging informations

        private readonly GradientBackdrop _background = new GradientBackdrop();
        private RenderHost _host;
        /// <summary>
        /// Nesting depth of SetAnimation(true) calls that have no matching false yet; Update does
        /// nothing while it is 1 or more.
        /// </summary>
        private int _freezeCount;
        private GraphicsDevice _device;
        private BasicEffect _effect;
        private SceneObjectCollection _sceneObjects = new SceneObjectCollection();
        private Color _selectionColor = Color.Aqua;
        private Boolean _animateSelection;
        /// <summary>
        /// Object picked by the latest left press; a double click centres on it instead of picking
        /// again, and mouse up and double click clear it.
        /// </summary>
        private ISceneNode _lastHitObject;
        /// <summary>
        /// World-space point under the cursor at the depth of the origin, taken at the last
        /// right-drag step; OnMouseMove pans by the difference to _currentPt.
        /// </summary>
        private Vector3 _downPt;
        private Vector3 _currentPt;
        private Matrix _worldMatrix = Matrix.Identity;
        /// <summary>
        /// The three light directions are fixed in camera space; DrawObject turns them into world
        /// space every frame, so the lighting keeps the same angle to the viewer while the camera
        /// orbits.
        /// </summary>
        private Vector3 _light0;
        private Vector3 _light1;
        private Vector3 _light2;
        /// <summary>
        /// Base colors copied from the default lighting, so the 0.85 scaling in DrawObject always
        /// starts from the same values and doesn't shrink the colors frame after frame.
        /// </summary>
        private Vector3 _light0Diffuse;
        private Vector3 _light0Specular;

        /// <summary>
        /// The static SelectionAnimator events point at this instance from here on. The collection
        /// built here has no device and no Changed or SelectionChanged handler until Initialize or
        /// the SceneObjects setter runs.
        /// </summary>
        public Scene() {
            SelectionAnimator.EntriesChanged += OnEntriesChanged;
            SelectionAnimator.MediaChanged += OnEntriesChanged;
            Background = true;
            AnimateSelection = true;
            _sceneObjects = new SceneObjectCollection(null);        // initialize with a null GraphicsDevice
        }

        /// <summary>
        /// Host is set before Device; the Device setter runs the whole of Initialize.
        /// </summary>
        public Scene(RenderHost host, GraphicsDevice device): this() {
            Host = host;
            Device = device;
        }

        /// <summary>
        /// Each call subscribes again to the given control. The handlers read _host, so they always
        /// act on the host that was assigned last.
        /// </summary>
        private void SetHost(RenderHost host) {
            _host = host;
            _host.Resize += new EventHandler(OnResize);
            _host.MouseDown += new MouseEventHandler(OnMouseDown);
            _host.MouseUp += new MouseEventHandler(OnMouseUp);
            _host.MouseMove += new MouseEventHandler(OnMouseMove);
            _host.MouseDoubleClick += OnMouseDoubleClick;
        }

        /// <summary>
        /// Throws ArgumentException on a null device and otherwise always returns true. Calling it
        /// again builds a new effect and camera and adds the collection handlers a second time.
        /// </summary>
        public Boolean Initialize(GraphicsDevice device) {
            if (device == null)
                throw new ArgumentException("a GraphicsDevice must be present");

            _device = device;

            _effect = new BasicEffect(_device) { VertexColorEnabled = true };
            _effect.EnableDefaultLighting();
            _light0Diffuse = _effect.DirectionalLight0.DiffuseColor;
            _light0Specular = _effect.DirectionalLight0.SpecularColor;
            // The camera starts at (15,15,30), turned by -π/2 on its first Euler component, and is
            // published through SceneGlobals together with this scene.
            ArcBall = new ArcballCamera(this) {
                              Position = new Vector3(15, 15, 30),
                              EulerAngles = new Vector3((Single) (-Math.PI/2), 0, 0),
                          };
            SceneGlobals.Camera = ArcBall;
            SceneGlobals.Root = this;

            _background.LoadContent(device);

            _light0 = Vector3.Left;
            _light1 = Vector3.Forward;
            _light2 = Vector3.Down;

            // The collection gets the device before its events are hooked, so objects added later
            // can build their GPU resources.
            _sceneObjects.Device = _device;
            _sceneObjects.Changed += OnSceneObjectsChanged;
            _sceneObjects.SelectionChanged += HandleObjectSelected;

            return true;
        }

        // serializtion
        #region Background

        [XmlAttribute]
        public Boolean Background { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets host control
        /// </summary>
        [XmlIgnore]
        public RenderHost Host {
            get { return _host; }
            set { SetHost(value); }
        }

        /// <summary>
        /// Gets or sets the graphics device.
        /// </summary>
        [XmlIgnore]
        public GraphicsDevice Device {
            get { return _device; }
            // Assigning a device runs the full Initialize, with no separate path.
            set { Initialize(value); }
        }

        /// <summary>
        /// Gets or bet the basic effect
        /// </summary>
        [XmlIgnore]
        public BasicEffect Effect {
            get { return _effect; }
            // The light colors taken in Initialize still come from the effect that was replaced.
            set { _effect = value; Update(); }
        }

        /// <summary>
        /// Gets or sets the color application for the upper left of the background
        /// </summary>
        [XmlElement]
        public Color ColorBackgroundTopLeft {
            get { return _background.TopLeftColor; }
            // The backdrop is reloaded so its new corner color reaches the GPU, then a repaint is
            // requested; the other three corner setters work the same way.
            set { _background.TopLeftColor = value;
                  if (_background != null)
                    _background.LoadContent(_device);
                  Update();
            }
        }
        /// <summary>
        /// Gets or sets the color application for the right top o the background
        /// </summary>
        [XmlElement]
        public Color ColorBackgroundTopRight {
            get { return _background.TopRightColor; }
            set { _background.TopRightColor = value;
                  if (_background != null)
                    _background.LoadContent(_device);
                  Update();
            }
        }
        /// <summary>
        /// Gets or sets the color application for the bottom right of the background
        /// </summary>
        [XmlElement]
        public Color ColorBackgroundBottomRight {
            get { return _background.BottomRightColor; }
            set { _background.BottomRightColor = value;
                  if (_background != null)
                    _background.LoadContent(_device);
                  Update();
            }
        }
        /// <summary>
        /// Gets or sets the color application for the bottom left of the background
        /// </summary>
        [XmlElement]
        public Color ColorBackgroundBottomLeft {
            get { return _background.BottomLeftColor; }
            set { _background.BottomLeftColor = value;
                  if (_background != null)
                    _background.LoadContent(_device);
                  Update();
            }
        }

        [XmlAttribute]
        public Boolean AnimateSelection {
            get { return _animateSelection; }
            // Switching this on restarts the refresh timer only when at least one object is
            // selected already. Switching it off leaves a running timer alone.
            set { 
                _animateSelection = value;
                if (_animateSelection)
                    foreach (SceneObject s in SceneObjects)
                        if (s.Selected == true) {
                            SelectionAnimator.StartSceneRefreshTimer();
                            break;
                        }
            }
        }

        /// <summary>
        /// Gets or sets the color application for the selection
        /// </summary>
        [XmlElement]
        public Color SelectionColor {
            get { return _selectionColor; }
            set { _selectionColor = value;  Update(); }
        }

        /// <summary>
        /// Serialize the object tree
        /// </summary>
        [XmlElement] public SceneObjectCollection SceneObjects {
            get { return _sceneObjects; }
            // XmlSerializer sets the collection through here. Handlers are hooked on the new
            // collection but its Device is left as it is, whereas Merge also assigns the device.
            set {
                _sceneObjects = value;
                if (_sceneObjects != null) {
                    _sceneObjects.Changed += OnSceneObjectsChanged;
                    _sceneObjects.SelectionChanged += HandleObjectSelected;
                }
                Update();
            }
        }

        [XmlIgnore]
        public ArcballCamera ArcBall { get; private set; }

        /// <summary>
        /// Gets or sets the world matrix
        /// </summary>
        [XmlIgnore]
        public Matrix WorldMatrix { get { return _worldMatrix; } set { _worldMatrix = value; } }

        /// <summary>
        /// Recentres the view: the midpoint of the object's bounds is moved to the origin, which is
        /// the camera's look-at target. Bounds (0,0,0)-(4,2,6) give the midpoint (2,1,3) and the
        /// world matrix Translate(-2,-1,-3). When nothing is hit, the world matrix goes back to
        /// identity. A fresh pick here also toggles the object's selection.
        /// </summary>
        private void OnMouseDoubleClick(Object s, MouseEventArgs e) {
            ISceneNode hitObject = _lastHitObject;
            if (hitObject == null)
                hitObject = PickItemAt(e.X, e.Y);

            if (hitObject == null) _worldMatrix = Matrix.Identity;
            else {
                BoundingBox b = hitObject.GetBounds(false, true);
                Vector3 v = b.Min + (b.Max - b.Min)/2;          
                _worldMatrix = Matrix.CreateTranslation(-v);          
            }

            _lastHitObject = null;
            Update();
        }

        private void OnMouseDown(Object s, MouseEventArgs e) {
            // Records this host as the active render control before any picking.
            SceneGlobals.RenderControl = _host;
            if (e.Button == MouseButtons.Left) {
                try {
                    PickItemAt(e.X, e.Y);
                }
                catch (Exception ex) {
                    // Exceptions thrown while picking are shown in a message box rather than
                    // passed on out of the event handler.
                    MessageBox.Show((ex.Message + "\n\ndo you want to see error detail?" + ex.TargetSite), Assembly.GetExecutingAssembly().FullName);
                }
            }
            else if (e.Button == MouseButtons.Right) {
                // Mouse capture marks a right drag as in progress; OnMouseMove checks it and
                // OnMouseUp releases it.
                _host.Capture = true;
                // Projecting the world origin gives its screen depth. Unprojecting the cursor at
                // that depth puts the drag point on the plane through the origin that faces the
                // camera, so the pan follows the cursor at that depth.
                Vector3 ptProj = Viewport.Project(Vector3.Zero, _effect.Projection, _effect.View, Matrix.Identity);
                _downPt = Viewport.Unproject(new Vector3(e.X, e.Y, ptProj.Z), _effect.Projection, _effect.View, Matrix.Identity);
            }
        }

        private void OnMouseMove(Object s, MouseEventArgs e) {
            if (!_host.Capture) return;
            if (e.Button != MouseButtons.Right) return;
            Vector3 ptProj = Viewport.Project(Vector3.Zero, _effect.Projection, _effect.View, Matrix.Identity);
            _currentPt = Viewport.Unproject(new Vector3(e.X, e.Y, ptProj.Z), _effect.Projection, _effect.View, Matrix.Identity);
            // Each step adds only the change since the last step, and the current point becomes
            // the new reference. If the point under the cursor moves from (1,0,0) to (3,0,0), the
            // world matrix gets a further translation of (2,0,0).
            _worldMatrix *= Matrix.CreateTranslation(_currentPt - _downPt);
            _downPt = _currentPt;
            // Marks the collection dirty because its objects are now seen under a different world
            // transform.
            _sceneObjects.IsDirty = true;
            Update();
        }

        private void OnMouseUp(Object s, MouseEventArgs e) {
            _host.Capture = false;
            _lastHitObject = null;
        }

        private void OnResize(Object sender, EventArgs e) {
            if (_host == null) return;
            // A host with zero width or height, for example when minimized, is not rendered.
            if (Viewport.Width <= 0) return;
            if (Viewport.Height <= 0) return;
            _host.Render();
        }

        public Viewport Viewport {
            // Built from the host's client size on each access, with depth from 0 to 1, so it
            // needs a host.
            get {
                Viewport v = new Viewport { X = 0, Y = 0 };
                v.Width = _host.ClientSize.Width;
                v.Height = _host.ClientSize.Height;
                v.MinDepth = 0;
                v.MaxDepth = 1.0f;
                return v;
            }
        }

        private void OnSceneObjectsChanged() {
            Update();
        }

        private void SetParamsToEffect() {
            // The view applies the arcball rotation and then looks from the camera position at the
            // origin. The projection uses a π/8 field of view, the viewport's aspect ratio and
            // clip planes at 1 and 3000.
            Effect.View = ArcBall.RotationMatrix * Matrix.CreateLookAt(ArcBall.Position, Vector3.Zero, Vector3.Up);                // set the shader parameters
            Effect.Projection = Matrix.CreatePerspectiveFieldOfView((Single) (Math.PI/8), Viewport.AspectRatio, 1.0f, 3000.0f);
        }

        public void Render() {
            // Clears to white and resets depth to 1, then draws the whole scene once for each pass
            // of the current technique.
            _device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

            foreach (EffectPass pass in Effect.CurrentTechnique.Passes) {
                pass.Apply();
                DrawObject();
            }
        }

        private void DrawObject() {
            // The backdrop is drawn with the effect before this frame's view and lighting are set.
            if (Background) _background.Draw(_effect);              // draw the background
            SetParamsToEffect();
            // Transposing the view inverts its rotation part, which carries the camera-space light
            // directions into world space.
            Matrix transformation = Matrix.Transpose(_effect.View);
            _effect.DirectionalLight0.Direction = Vector3.Transform(_light0, transformation);
            _effect.DirectionalLight0.DiffuseColor = _light0Diffuse * 0.85f;
            _effect.DirectionalLight0.SpecularColor = _light0Specular * 0.85f;

            _effect.DirectionalLight1.Direction = Vector3.Transform(_light1, transformation);
            _effect.DirectionalLight2.Direction = Vector3.Transform(_light2, transformation);

            long vertexCount = 0;
            foreach (ISceneNode o in _sceneObjects) {                                       // draw main objects
                if (!o.IsVisible) continue;
                // Only objects whose type is exactly Group are skipped; subclasses of Group are
                // still drawn.
                if (o.GetType() == typeof(Group)) continue;

                // With animation on, the color works out to c/2 + t·white, where c is the object
                // color and t is SelectionCycle. For c=(0.4,0.6,0.8), t=0 gives (0.2,0.3,0.4) and
                // t=0.5 gives (0.7,0.8,0.9). With animation off, the fixed SelectionColor is used.
                if (o.IsSelected && o.Tag != "HightlightedObject") {
                    if (AnimateSelection)
                        _effect.DiffuseColor = o.Color.ToVector3() + Vector3.Lerp(-o.Color.ToVector3() / 2, Color.White.ToVector3() - o.Color.ToVector3() / 2, SelectionAnimator.SelectionCycle);
                    else
                        _effect.DiffuseColor = SelectionColor.ToVector3();
                }
                else _effect.DiffuseColor = o.Color.ToVector3();

                // Every object shares the one world matrix, so panning and recentring move the
                // whole scene together.
                _effect.World = WorldMatrix;

                o.Draw(_effect);
                if (ShowDebugInfo) {
                    GeometricObject a = o as GeometricObject;
                    if (a == null) continue;
                    vertexCount += a.GetVertexPositions(true, false).Length;
                }
            }

            if (ShowDebugInfo) {
                // The sprite batch is created and disposed on every frame that shows debug
                // information, and the font comes from SceneGlobals.Content.
                var batch = new SpriteBatch(_device);         // draw tracking informations
                var font = SceneGlobals.Content.Load<SpriteFont>("font\\spriteFont");
                batch.Begin();
                String s = "faces : " + (vertexCount/3);
                batch.DrawString(font, s, new Vector2(10, 10), Color.White);
                batch.End();
                batch.Dispose();
            }
        }

        /// <summary>
        /// true freezes repainting and false undoes one freeze, so calls must come in pairs. true,
        /// true, false leaves the count at 1 and the scene still frozen, and surplus false calls
        /// stop at 0.
        /// </summary>
        public void SetAnimation(Boolean state) {                                  // freeze the scene
            _freezeCount += state ? 1 : -1;
            if (_freezeCount < 0) _freezeCount = 0;
            Update();
        }

        /// <summary>
        /// Only invalidates the host so it repaints later, and does nothing without a host or while
        /// frozen.
        /// </summary>
        public void Update() {                                          // refresh the host control
            if (_host == null) return;
            if (_freezeCount >= 1) return;
            _host.Invalidate();
        }

        /// <summary>
        /// Frames the whole scene: its bounding sphere is moved to the origin and the camera slides
        /// along its current direction until the sphere fits.
        /// </summary>
        public void Clear() {
            BoundingSphere boundingSphere = BoundingSphere.CreateFromBoundingBox(GetBounds());
            _worldMatrix = Matrix.CreateTranslation(-boundingSphere.Center);
            SetParamsToEffect();
            var frustum = new BoundingFrustum( _effect.View * _effect.Projection);
            Vector3[] vs = frustum.GetCorners();                                                                           
            // Frustum corners 0 and 1 sit on the near plane and 4 and 5 on the far plane. The
            // angle between the two edges from near to far gives the horizontal view angle.
            Double angleMax = Math.Acos(Vector3.Dot(Vector3.Normalize(vs[4] - vs[0]), Vector3.Normalize(vs[5] - vs[1])));
            // Half that angle is used, capped at π/16, half the vertical field of view. A radius
            // of 5 at π/16 (tan ≈ 0.199) gives a distance of about 25.1, which is then clamped to
            // 1..1000.
            angleMax = Math.Min((Single) Math.PI/16, angleMax/2);
            var distance = (Single) (boundingSphere.Radius/Math.Tan(angleMax));
            distance = MathHelper.Clamp(distance, 1, 1000);
            ArcBall.Position = Vector3.Normalize(ArcBall.Position)*distance;
        }

        private ISceneNode PickItemAt(Int32 mx, Int32 my) {
            // A plain click clears the selection first. Shift or Control held alone keeps it so
            // the click toggles one more object; Shift and Control together count as a plain
            // click.
            if ((Control.ModifierKeys != Keys.Shift) && (Control.ModifierKeys != Keys.Control))
                ResetSelection();

            var hits = new List<HitResult>();                             // sorted by distances

            // Picking uses a clone of the effect, so setting World here doesn't change the effect
            // used for rendering.
            var effect = (BasicEffect) _effect.Clone();
            effect.World = _worldMatrix;

            foreach (SceneObject o in _sceneObjects) {
                if (!o.IsSelectable) continue;
                if (!o.IsVisible) continue;

                var depth = o.GetDepthAt(effect, mx, my);
                // GetDepthAt returns -1 when the object isn't under the cursor.
                if (depth == -1) continue;
                hits.Add(new HitResult(depth, o));
            }
            effect.Dispose();

            //All set, we just select the closest item that is colliding with our ray from the above code.
            if (hits.Count <= 0) return null;
            // After sorting by HitResult's ordering, the first entry is the one that gets picked.
            // Its selection is toggled, so clicking an object that is already selected with Shift
            // deselects it.
            hits.Sort();
            _sceneObjects.SetSelected(hits[0].SceneObject, !hits[0].SceneObject.IsSelected);
            _lastHitObject = hits[0].SceneObject;
            return hits[0].SceneObject;
        }

        /// <summary>
        /// Starts the refresh timer when selection animation is on, and never stops it here.
        /// </summary>
        internal void HandleObjectSelected(ISceneNode s) {
            if (AnimateSelection)
                SelectionAnimator.StartSceneRefreshTimer();
        }

        public void ResetSelection() {
            // Freezing around the bulk deselect stops each change event from invalidating the
            // host; one Update follows at the end.
            SetAnimation(true);
            _sceneObjects.SetSelectableSelected(false);
            if (AnimateSelection) {
                // The animation cycle goes back to its start so the next selection begins from the
                // dimmed color.
                SelectionAnimator.SelectionCycle = 0;
                SelectionAnimator.StopSceneRefreshTimer();
            }
            SetAnimation(false);
            Update();
        }

        private void OnEntriesChanged(Object sender, EventArgs e) {
            Update();
        }

        public BoundingBox GetBounds() {
            return GeometryHelper.GetCombinedBounds(_sceneObjects, false);
        }

        /// <summary>
        /// Takes over the source's collection and gives it this scene's device and handlers. No
        /// Update is requested here.
        /// </summary>
        public void Merge(IScene source) {
            _sceneObjects = source.SceneObjects;
            _sceneObjects.Device = _device;
            _sceneObjects.Changed += OnSceneObjectsChanged;
            _sceneObjects.SelectionChanged += HandleObjectSelected;
        }

        /// <summary>
        /// Puts the camera into a preset position and angle for each primitive kind, with kinds not
        /// listed left alone. Only Point also resets the world matrix. When lookAtObject is true,
        /// Clear then frames the whole scene from the preset's direction.
        /// </summary>
        public void AddPrimitive(PrimitiveKind v, Boolean lookAtObject) {
            switch (v) {
                case PrimitiveKind.Point:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(15, 15, 30);
                    ArcBall.EulerAngles = new Vector3((Single)(-Math.PI) / 2, 0, 0);
                    WorldMatrix = Matrix.Identity;
                    break;
                case PrimitiveKind.Line:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(0, 0, 15);
                    ArcBall.EulerAngles = new Vector3((Single)(-Math.PI) / 2, (Single)Math.PI / 2, 0);
                    break;
                case PrimitiveKind.Triangle:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(0, 0, 15);
                    ArcBall.EulerAngles = new Vector3((Single)(-Math.PI) / 2, (Single)(-Math.PI) / 2, 0);
                    break;
                case PrimitiveKind.Quad:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(0, 0, 15);
                    ArcBall.EulerAngles = new Vector3((Single)(-Math.PI) / 2, 0, 0);
                    break;
                case PrimitiveKind.Circle:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(0, 0, -15);
                    ArcBall.EulerAngles = new Vector3((Single)(-Math.PI) / 2, 0, 0);
                    break;
                case PrimitiveKind.Sphere:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(0, 0, 15);
                    // Sphere and Cube keep whatever Euler angles ResetState leaves.
                    break;
                case PrimitiveKind.Cube:
                    ArcBall.ResetState();
                    ArcBall.Position = new Vector3(0, 0, -15);
                    break;
            }
            if (lookAtObject) Clear();
        }
    }
}
