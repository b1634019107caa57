/*
 * Turns mouse input on the scene's host control into camera rotation and zoom. A left drag maps
 * the pointer onto a unit sphere and combines an arc rotation with the rotation held when the drag
 * began. The wheel, or a vertical move with both buttons held, scales Position toward or away from
 * the origin. The constructor clears state, subscribes the input and resize handlers, then sizes
 * the viewport, so the pixel-to-sphere mapping has real dimensions before any event arrives. The
 * property setters and Drag call scene.Update after changing state.
 */
using System;
using Microsoft.Xna.Framework;
using S = System.Drawing;
using D = System.Windows.Forms;

namespace App.Cameras {
    public sealed class ArcballCamera : IRenderable {

        /// <summary>
        /// Supplies the host control, graphics device, effect and update hook that the camera reads
        /// and notifies.
        /// </summary>
        readonly IScene scene;

        protected Vector2 ScreenCenter;
        /// <summary>
        /// Holds two kinds of value. During an arcball drag it is the latest point on the sphere;
        /// during a two-button zoom it is the last pointer position in pixels. Its meaning depends
        /// on which mode wrote it last.
        /// </summary>
        protected Vector3 LastMousePosition;
        protected Vector3 PanAmount;
        protected Vector3 DragStartVector;
        protected Quaternion DragStartRotation;
        protected int ViewportHeight;
        protected bool DragActive;
        protected S.Point MouseAnchor;
        /// <summary>
        /// Matrices are built from it through GetCurrentRotation, which normalizes a copy, so drift
        /// from repeated products does not reach them.
        /// </summary>
        protected Quaternion Rotation;
        protected Quaternion LastRotation;
        protected Vector3 TargetPosition;
        /// <summary>
        /// Reset to 1 by ResetState and set to 0.9 by the two-argument SetViewport.
        /// </summary>
        protected float FitMargin;
        protected float ZoomScale;
        protected Quaternion SavedRotation;
        protected Matrix ViewMatrix;
        protected Matrix WorldMatrix;
        protected int ViewportWidth;
        protected float ZoomAmount;
        protected Vector3 CursorOffset;

        public ArcballCamera(IScene scene) {

            this.scene = scene;

            ResetState();

            Render();

            SetViewport(scene.Host.ClientSize.Width, scene.Host.ClientSize.Height);
        }


        #region public members

        public Vector3 Position {
            get {
                return TargetPosition;
            }

            set {
                TargetPosition = value;
                scene.Update();
            }
        }

        public Vector3 EulerAngles {

            set {
                // The angles are in radians. With XNA's row-vector matrices, the X rotation
                // applies first, then Y, then Z. The property has a setter only.
                Rotation = Quaternion.CreateFromRotationMatrix(
                                Matrix.CreateRotationX(value.X)
                                *
                                Matrix.CreateRotationY(value.Y)
                                *
                                Matrix.CreateRotationZ(value.Z)
                              );
                scene.Update();
            }
        }

        public Vector3 PanOffset {
            get {

                return PanAmount;
            }
            set {

                PanAmount = value;
                scene.Update();
            }
        }

        public Matrix RotationMatrix {
            get {
                return Matrix.CreateFromQuaternion(GetCurrentRotation());
            }
        }

        public bool IsDragging {
            get {

                return DragActive;
            }
        }

        /// <summary>
        /// The eye in the space of <see cref="GetProjection"/>
        /// </summary>
        public Vector3 ViewCenter {
            get {
                return Vector3.Transform(Vector3.Zero, GetProjection());
            }
        }
        #endregion

        public void Zoom(float value) {

            ZoomAmount = value;

            // Example: if Position has length 10 and value is -0.12, the new length is 8.8, so the
            // camera moves toward the origin.
            Vector3 newLocation = Position * (1 + value);

            // Moves that would leave the open range of lengths between 1 and 1000 are dropped
            // entirely, and Position keeps its old value. ZoomAmount is still recorded.
            if (newLocation.Length() <= 1 || newLocation.Length() >= 1000)
                return;

            Position = newLocation;
        }

        public void ResetState() {

            DragStartVector = Vector3.Zero;
            LastMousePosition = Vector3.Zero;
            DragStartRotation = Quaternion.Identity;
            TargetPosition = Vector3.Zero;
            PanAmount = Vector3.Zero;
            Rotation = Quaternion.Identity;
            ViewMatrix = Matrix.Identity;
            WorldMatrix = Matrix.Identity;

            DragActive = false;

            FitMargin = 1.0f;
            ZoomScale = 1.0f;
        }

        public Vector2 ToNormalizedScreen(int x, int y) {

            // The screen y is flipped only when the camera sits on the positive Z side; otherwise
            // y keeps its screen direction, where down is positive.
            if (Position.Z > 0) {

                y = ViewportHeight - y;
            }

            // Maps pixels to the range -1 to 1. Example: with width 800, x = 600 gives (1200 -
            // 800) / 800 = 0.5, and x = 0 gives -1.
            float mouseX = 2f * x - ViewportWidth;
            mouseX /= ViewportWidth;

            float mouseY = 2f * y - ViewportHeight;
            mouseY /= ViewportHeight;

            return new Vector2(mouseX, mouseY);
        }

        public Vector3 ProjectToSphere(Vector2 p) {

            Vector3 point = new Vector3(p.X, p.Y, 0f);
            float lengthSquared = p.LengthSquared();

            //Are we on the trackball?
            if (lengthSquared < 1.0f) {

                // Inside the unit circle, the point is lifted onto the hemisphere. Example: (0.6,
                // 0) becomes (0.6, 0, 0.8), which has length 1.
                point.Z = (float)Math.Sqrt(1 - lengthSquared);

            } else {
                //no, so scale back towards the trackball
                point.X = (float)(point.X / Math.Sqrt(lengthSquared));
                // Outside the circle, the point is scaled back onto the rim with z left at 0.
                // Example: (2, 0) becomes (1, 0, 0).
                point.Y = (float)(point.Y / Math.Sqrt(lengthSquared));
            }
            return point;
        }

        public Quaternion GetCurrentRotation() {

            // Normalizes a copy, so the stored Rotation itself is left as it was.
            Quaternion r = new Quaternion(
                Rotation.X,
                Rotation.Y,
                Rotation.Z,
                Rotation.W
            );
            r.Normalize();
            return r;
        }

        public Quaternion GetArcRotation(Vector3 start, Vector3 end) {

            // For unit vectors, the cross product as xyz and the dot product as w form a unit
            // quaternion. It rotates about their common normal by twice the angle between them.
            Vector3 cross = Vector3.Cross(start, end);

            return new Quaternion(
                          cross.X,
                          cross.Y,
                          cross.Z,
                          Vector3.Dot(start, end)
                         );
        }

        /// <summary>
        /// Builds the same quaternion as GetArcRotation, but needs no instance.
        /// </summary>
        public static Quaternion CreateArcRotation(
            Vector3 start, Vector3 end) {
            //make output quaternion in the right form
            //by construction the xyz components are the
            //cross product and the w component is the dot

            float dot = Vector3.Dot(start, end);
            Vector3 cross = Vector3.Cross(start, end);

            return new Quaternion(cross.X, cross.Y, cross.Z, dot);
        }

        /// <summary>
        /// The projection the scene draws with
        /// </summary>
        public Matrix GetProjection() {

            return scene.Effect.Projection;
        }

        public Matrix GetRotationMatrix() {

            return Matrix.CreateFromQuaternion(GetCurrentRotation());
        }

        #region Events linking

        public void SetViewport(int w, int h) {

            // Uses a default fit margin of 0.9.
            SetViewport(w, h, 0.9f);
        }

        public void SetViewport(int w, int h, float margin) {

            ViewportWidth = w;
            ViewportHeight = h;
            FitMargin = margin;

            ScreenCenter = new Vector2(w / 2.0f, h / 2.0f);
        }

        public void BeginDrag(int x, int y) {

            DragActive = true;
            // Keeping the rotation from the start of the drag lets each Drag recompute from a
            // fixed base rather than pile up small increments.
            DragStartRotation = Rotation;

            Vector2 p1 = ToNormalizedScreen(x, y);
            DragStartVector = ProjectToSphere(p1);
        }

        public void Drag(int x, int y) {

            if (!DragActive)
                return;

            Vector2 p2 = ToNormalizedScreen(x, y);
            LastMousePosition = ProjectToSphere(p2);

            // Depends only on the start point and the current pointer, so moving back to the start
            // point restores DragStartRotation.
            LastRotation = Rotation = GetArcRotation(DragStartVector, LastMousePosition) * DragStartRotation;

            scene.Update();
        }

        public void EndDrag() {

            DragActive = false;
            LastMousePosition = Vector3.Zero;
        }
        #endregion

        #region Events , input ,resize

        void OnClientSizeChanged(object sender, EventArgs e) {
            SetViewport(scene.Host.ClientSize.Width, scene.Host.ClientSize.Height);
        }
        void OnDeviceReset(object sender, EventArgs e) {
            SetViewport(scene.Host.ClientSize.Width, scene.Host.ClientSize.Height);
        }

        void OnMouseWheel(object sender, D.MouseEventArgs e) {

            // A wheel notch of 120 gives Zoom(-0.12), shrinking Position by 12% and moving the
            // camera closer. A negative delta moves it away.
            Zoom(-(float)(e.Delta) / 1000);

            // Marks scene objects dirty so the next frame redraws them.
            scene.SceneObjects.IsDirty = true;
        }

        void OnMouseUp(object sender, D.MouseEventArgs e) {

            scene.Host.Capture = false;
            if (DragActive) {
                EndDrag();
            }
        }

        void OnMouseMove(object sender, D.MouseEventArgs e) {

            if (DragActive) {
                scene.SceneObjects.IsDirty = true;

                // Both buttons held means vertical movement zooms instead of rotating.
                if (D.Control.MouseButtons == (D.MouseButtons.Left | D.MouseButtons.Right)) {

                    Vector3 mouse = new Vector3(e.Location.X, e.Location.Y, 0);
                    // Uses pixel distance since the last move. Example: moving 30 pixels down
                    // calls Zoom(0.1), which scales Position by 1.1.
                    float zoomValue = mouse.Y - LastMousePosition.Y;

                    Zoom(zoomValue / 300);

                    LastMousePosition = mouse;
                   
                } else if (e.Button == D.MouseButtons.Left) {
                    Drag(e.X, e.Y);
                }
             }
        }

        void OnMouseDown(object sender, D.MouseEventArgs e) {

            //R+L =>Zoom
            if (D.Control.MouseButtons == (D.MouseButtons.Left | D.MouseButtons.Right)) {

                // Capturing the pointer keeps move and up events coming to the host even when the
                // pointer leaves it.
                scene.Host.Capture = true;
                // This sets only the pixel anchor and starts no drag. OnMouseMove zooms only while
                // DragActive is true, which needs an earlier left press.
                LastMousePosition = new Vector3(e.X,e.Y,0);

                return;
            }

            if (e.Button == D.MouseButtons.Left) {

                scene.Host.Capture = true;
                BeginDrag(e.X, e.Y);
            }
        }
        #endregion

        #region Member methods

        public void Render() {

            // Only subscribes handlers and draws nothing. Each call adds another subscription to
            // every event.
            scene.Host.MouseDown += OnMouseDown;
            scene.Host.MouseMove += OnMouseMove;
            scene.Host.MouseUp += OnMouseUp;

            scene.Host.MouseWheel += OnMouseWheel;

            scene.Host.ClientSizeChanged += OnClientSizeChanged;
            scene.Device.DeviceReset += OnDeviceReset;
        }
        #endregion

    }
}
