using System;
using System.Collections.Generic;

using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using App.Cameras;
using MileNia.GaltaRa.Geometric;
using MileNia.GaltaRa.Specific;

namespace MileNia.GaltaRa
{
	[XmlInclude(typeof(GeometricObject))]
	[XmlInclude(typeof(Group))]
	[Serializable()]
	public abstract class SceneObject : IComparable<ISceneNode>, ISceneNode, IEquatable<ISceneNode>
	{
		/// <summary>NoColor is a Color with alpha set to 0. Used to state a blank color</summary>
		[XmlIgnore]
		public static Color NoColor = new Color(Vector4.Zero);

		#region Properties

		#region Not serialized
		/// <summary>
		/// In abstract classes - Do not backup in serialization
		/// </summary>
		[XmlIgnore]
		public bool IsDirty
		{
			get { return _isDirty; }
			set
			{
				_isDirty = value;
				foreach (SceneObject obj in Satellites)
				{
					obj.IsDirty = _isDirty;
				}
			}
		}

		// Events

		protected internal delegate void PropertyChangedHandler(SceneObject obj, bool prepareAgain);
		protected internal event PropertyChangedHandler PropertyChanged;

		// Not serialized
		[XmlIgnore]
		public Texture2D Texture
		{
			get { return _texture; }
			set
			{
				_texture = value;
				NotifyPropertyChanged(true);
			}
		}

		// Not serialized
		[XmlIgnore]
		public GraphicsDevice Device { get { return _device; } }
		#endregion

		[XmlAttribute] public string Id { get { return _id; } set { _id = value; } }
		[XmlAttribute] public bool WireFrame { get; set; }
		[XmlElement]
		public virtual Color Color
		{
			get { return _color; }
			set
			{
				_color = value;
				NotifyPropertyChanged();
			}
		}
		// Wether this object is entirely opaque or not
		[XmlIgnore]
		public virtual bool IsTransparent
		{
			get { return _color.A < 255; }
		}
		/// <summary>
		/// Determines whether or not the current object is selected
		/// May only be set internaly
		/// </summary>
		[XmlIgnore]
		internal virtual bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				NotifySelectionChanged();
			}
		}
		[XmlIgnore]
		public bool IsSelected { get { return _selected; } }

        /// <summary>Indicates if this object can be selected or not</summary>
		[XmlAttribute]
        public virtual bool IsSelectable
        {
            get { return _isSelectable; }
            set
            {
                _isSelectable = value;
                NotifyPropertyChanged();
            }
        }
		[XmlAttribute]
		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				_isVisible = value;
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Position in the universe relative to the parent node
		/// For individual Points3D, this is their actual postion
		/// </summary>
		[XmlElement]
		public virtual Vector3 Location
		{
			get { return _location; }
			set
			{
				_location = value;
				UpdateTransforms();
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Rotation/translation pivot relative to the current object absolute location
		/// Do not change this if you do not understand what you're doing
		/// </summary>
		[XmlElement]
		public virtual Vector3 Pivot
		{
			get { return _pivot; }
			set
			{
				_pivot = value;
				UpdateTransforms();
				NotifyPropertyChanged();
			}
		}
		[XmlElement]
		public virtual Vector3 Angle
		{
			get { return _angle; }
			set
			{
				_angle = value;
				UpdateTransforms();
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Rotation/translation parallel to the Pivot member, with an offset equal to Pivot.
		/// Basically applies a rotation/translation on the pivot itself.
		/// Do not change this if you do not understand what you're doing
		/// </summary>
		[XmlElement]
		public virtual Vector3 PivotAngle
		{
			get { return _pivotAngle; }
			set
			{
				_pivotAngle = value;
				UpdateTransforms();
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Pivot point in absolute coordinates
		/// Read-only property
		/// </summary>
		[XmlIgnore]
		public virtual Vector3 AbsolutePivot
		{
			get { return Vector3.Transform(_pivot, AbsoluteTransform); }
		}
		/// <summary>
		/// Position in absolute coordinates
		/// Read-only property
		/// </summary>
		[XmlIgnore]
		public virtual Vector3 AbsoluteLocation
		{
			get
			{
				if (_isDirty)
				{
					_absoluteLocation = Vector3.Transform(Vector3.Zero, AbsoluteTransform);
				}
				return _absoluteLocation;
			}
		}
		/// <summary>
		/// Scale relative to the parent object
		/// </summary>
		[XmlElement]
		public virtual Vector3 Scale
		{
			get { return _scale; }
			set
			{
				_scale = value;
				UpdateTransforms();
				NotifyPropertyChanged(true);
			}
		}
		/// <summary>
		/// Name to identify a point externally - Human readable
		/// </summary>
		[XmlAttribute]
		public virtual string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Short tag for internal processing, unaccessible by end-users
		/// </summary>
		[XmlAttribute]
		public virtual string Tag
		{
			get;
			set;
		}
		[XmlIgnore]
		public virtual Matrix AbsoluteTransform
		{
			get
			{
				if (!_isDirty)
				{
					return _absoluteTransfrom;
				}
				else
				{
					ISceneNode current = this;
					Matrix partial = LocalTransform;
					while (((current = current.Parent) != null))
					{
						partial = partial * current.LocalTransform;
					}
					_absoluteTransfrom = partial;
					_absoluteLocation = Vector3.Transform(Vector3.Zero, partial);
					_isDirty = false;
					return _absoluteTransfrom;
				}
			}
		}
		/// <summary>
		/// Absolute (Parent vs current)
		/// Read-only property
		/// </summary>
		[XmlIgnore]
		public virtual Vector3 AbsoluteScale
		{
			get
			{
				ISceneNode current = this;
				Vector3 absolute = _scale;
				while (((current = current.Parent) != null))
				{
					absolute = absolute * current.Scale;
				}
				return absolute;
			}
		}
		/// <summary>
		/// Absolute (Parent vs current)
		/// Read-only property
		/// </summary>
		[XmlIgnore]
		public virtual Vector3 AbsoluteAngle
		{
			get
			{
				ISceneNode current = this;
				Vector3 absolute = Angle;
				while (((current = current.Parent) != null))
				{
					absolute = absolute + current.Angle;
				}
				return absolute;
			}
		}
		/// <summary>
		/// Local transformation (Parent vs current)
		/// Read-only property
		/// </summary>
		[XmlIgnore]
		public virtual Matrix LocalTransform
		{
			get { return _localTransform; }
		}
		/// <summary>
		/// Parent object for linking via Satellite lists
		/// </summary>
		[XmlIgnore]
		public ISceneNode Parent
		{
			get { return _parent; }
			set
			{
				// This is the root object, let it enter the Scene
				if (_parent == null)
				{
					_parent = value;
				}
				else if (value == Parent)
				{
					// Don't do anything; The current object is already linked to this parent
				}
				else
				{
					if (value != null)
					{
						_parent.Satellites.RemoveById(Id);
						_parent = value;
						_parent.Satellites.Add(this);
					}
				}
			}
		}
		/// <summary>
		/// Collection of child objects
		/// </summary>
		[XmlElement]
		public ISceneNodeList Satellites
		{
			get { return _satellites; }
			set
			{
				foreach (SceneObject obj in value)
				{
					_satellites.Add(obj);
				}
				value.Clear();
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Alpha value of the current object in integer format (0-255)
		/// </summary>
		[XmlIgnore]
		public int Transparency
		{
			get { return _color.A; }
			set
			{
				_color.A = (byte)MathHelper.Clamp(value, 0, 255);
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Get or set user properties for an object
		/// </summary>
		/// <param name="propName">Property name</param>
		/// <returns></returns>
		[XmlIgnore]
		public object this[string propName]
		{
			get
			{
				if (_properties.ContainsKey(propName))
				{
					return _properties[propName];
				}
				return null;
			}
			set
			{
				if (_properties.ContainsKey(propName))
				{
					_properties[propName] = value;
				}
				else
				{
					_properties.Add(propName, value);
				}
			}
		}
		#endregion

		#region XmlObjects

		private bool _isDirty = true;
		protected Matrix _localTransform = Matrix.Identity;
		protected Matrix _localRotation = Matrix.Identity;
		protected Matrix _localPivotRotation = Matrix.Identity;
		protected Matrix _localScale = Matrix.Identity;
		protected Matrix _localTranslation = Matrix.Identity;
		#endregion

		protected SceneObject()
		{
			_satellites = new ISceneNodeList(this);
		}

		/// <summary>
		/// Invokes the PropertyChanged event
		/// </summary>
		protected void NotifyPropertyChanged() { if (PropertyChanged != null) { PropertyChanged(this, false); } }

		/// <summary>
		/// Invokes the PropertyChanged event
		/// </summary>
		/// <param name="prepareAgain">Whether or not preparation should be performed again</param>
		protected void NotifyPropertyChanged(bool prepareAgain) { if (PropertyChanged != null) { PropertyChanged(this, prepareAgain); } }

		// Variables'n'stuff
		protected GraphicsDevice _device;
		protected BasicEffect _effect;
		protected Vector3 _location;

		protected Vector3 _pivotAngle;
		protected Vector3 _scale = Vector3.One;
		protected Vector3 _angle;
		protected string _id;
		protected Vector3 _pivot;
		protected bool _isVisible = true;
		protected Color _color = NoColor;
		protected string _name;
		protected ISceneNodeList _satellites;
		protected string _textureFile;
		protected Texture2D _texture;
		protected Matrix _absoluteTransfrom = Matrix.Identity;
		protected Vector3 _absoluteLocation = Vector3.Zero;
		protected bool _selected = false;
		protected bool _autoDeleteTexture = false;
		protected bool _isSelectable = true;
		protected Dictionary<string, object> _properties = new Dictionary<string, object>();
		protected internal ISceneNode _parent;



		#region Events
		protected internal event SceneObjectCollection.SelectionChangedHandler SelectionChanged;

		/// <summary>
		/// Invokes the SelectionChanged event
		/// Called internally!!!
		/// </summary>
		protected void NotifySelectionChanged() { if (SelectionChanged != null) { SelectionChanged(this); } }
		#endregion

		/// <summary>
		/// Loads up the current node in memory
		/// </summary>
		/// <param name="device"></param>
		public virtual void LoadContent(GraphicsDevice device) { _device = device; UpdateTransforms(); }

		#region Checkings
		/// <summary>
		/// Get depth at the given position
		/// </summary>
		/// <param name="effect">The effect in use</param>
		/// <param name="x">The horizontal position</param>
		/// <param name="y">The vertical position</param>
		public virtual float GetDepthAt(BasicEffect effect, int x, int y) { return -1; }
		/// <summary>
		/// Calculate local bounding box for this object
		/// </summary>
		public virtual BoundingBox GetBounds(bool includeSatellites, bool multiplyTransform = true) { return new BoundingBox(); }
		#endregion

		/// <summary>
		/// Load a texture in the current object
		/// </summary>
		/// <param name="filePath">The path to the texture file</param>
		/// <param name="autoDelete">Wether or not to auto-delete the resource when the current object is disposed</param>
		public virtual void SetImage(string filePath, bool autoDelete) { }

		/// <summary>
		/// Load a texture in the current object
		/// </summary>
		/// <param name="texture">The Image object</param>
		public virtual void SetImage(System.Drawing.Image texture) { }

		/// <summary>
		/// Prepares the current object for drawing
		/// </summary>
		/// <param name="effect">The previously instanced BasicEffect</param>
		/// <returns></returns>
		public virtual void ApplyEffect(BasicEffect effect)
		{
			_effect = effect;
			effect.Alpha = _color.A / 255f;
			effect.World = AbsoluteTransform * effect.World;

			if (_color.A < 255)
			{
				_device.BlendState = BlendState.AlphaBlend;

				// Tell DirectX not to write into the depth buffer
				// Transparent objects occlude the objects below, so we don't want them to occlude themselves.
				// Yes, I could cheat a little here - But I don't think it's worth it
				_device.DepthStencilState = new DepthStencilState() { DepthBufferWriteEnable = false };
			}
			else
			{
				_device.BlendState = BlendState.Opaque;
				_device.DepthStencilState = new DepthStencilState() { DepthBufferWriteEnable = true };
			}

			float fac = 0;
			if (this["Selection Factor"] != null) { fac = (float)this["Selection Factor"]; }

			effect.GraphicsDevice.RasterizerState = new RasterizerState { DepthBias = fac, SlopeScaleDepthBias = fac, ScissorTestEnable = true, MultiSampleAntiAlias = true, FillMode = WireFrame ? FillMode.WireFrame : FillMode.Solid };
		}
		/// <summary>
		/// Draws the current object with a previously assigned effect
		/// </summary>
		/// <returns></returns>
		public virtual void Draw(BasicEffect effect)
		{
			_effect = effect;
		}
		public virtual void DrawSelection(BasicEffect effect)
		{
			_effect = effect;
			effect.Alpha = 1f;
			_device.BlendState = BlendState.Opaque;
			_device.DepthStencilState = new DepthStencilState() { DepthBufferWriteEnable = true };
			effect.World = Matrix.Identity;
			effect.DiffuseColor = Color.White.ToVector3();
			_device.BlendState = BlendState.Opaque;

			if (this["Selection Factor"] != null)
			{ effect.GraphicsDevice.RasterizerState = new RasterizerState { ScissorTestEnable = true, MultiSampleAntiAlias = true }; }
		}

		public virtual int CompareTo(ISceneNode other)
		{
			if (Id.Equals(other.Id)) { return 0; }
			if (!IsVisible) return other.IsVisible ? -1 : 0;
			if (!other.IsVisible) return 1;

			Matrix view = Matrix.Identity;
			if (_effect != null) { view = _effect.View; }
			view = view * SceneGlobals.Camera.GetProjection();
			Vector3 thisLocation = Vector3.Transform(AbsoluteLocation, view);	
			Vector3 otherLocation = Vector3.Transform(other.AbsoluteLocation, view);

			Vector3 comparisonPoint = SceneGlobals.Camera.ViewCenter;
			float thisDist = Vector3.DistanceSquared(comparisonPoint, thisLocation);
			float otherDist = Vector3.DistanceSquared(comparisonPoint, otherLocation);

			if (IsTransparent && other.IsTransparent) { return otherDist.CompareTo(thisDist); }
			if (IsTransparent && !other.IsTransparent) { return 1; }
			if (!IsTransparent && other.IsTransparent) { return -1; }

			return 0;
		}
		public virtual bool Equals(ISceneNode other)
		{
			return Id.Equals(other.Id);
		}

		/// <summary>
		/// Returns a complete list of this object and all its child objects (No matter its depth)
		/// </summary>
		/// <returns>List of objects</returns>
		public virtual List<ISceneNode> GetDescendants()
		{
			List<ISceneNode> list = new List<ISceneNode>();
			Stack<SceneObject> stack = new Stack<SceneObject>();
			stack.Push(this);
			while (stack.Count > 0)
			{
				SceneObject obj = stack.Pop();
				list.Add(obj);
				foreach (SceneObject thisObj in obj._satellites)
				{
					stack.Push(thisObj);
				}
			}
			return list;
		}


		// pivotAngle parameter: Rotation around pivoting point (goes with pivot param)
		//  - All other transformation matrixes have the pivoting point as the world origin entity
		//  - Can be used to cheat animations for some weird-ass rotations
		protected void UpdateTransforms()
		{
			IsDirty = true;
			_localScale = Matrix.CreateScale(_scale);
			_localTranslation = Matrix.CreateTranslation(_location);
			if (_angle != Vector3.Zero)
			{
				_localRotation = Matrix.CreateRotationX(_angle.X) * Matrix.CreateRotationY(_angle.Y) * Matrix.CreateRotationZ(_angle.Z);
			}
			else
			{
				_localRotation = Matrix.Identity;
			}
			if (_pivotAngle != Vector3.Zero)
			{
				_localPivotRotation = Matrix.CreateTranslation(-_pivot)
					* Matrix.CreateRotationX(_pivotAngle.X) * Matrix.CreateRotationY(_pivotAngle.Y) * Matrix.CreateRotationZ(_pivotAngle.Z)
					* Matrix.CreateTranslation(_pivot);
			}
			else
			{
				_localPivotRotation = Matrix.Identity;
			}
			_localTransform = _localScale * _localRotation * _localTranslation * _localPivotRotation;
		}
	}
}
