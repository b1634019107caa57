/*
 * Wraps a content-pipeline-built XNA model as a scene object that the base geometric type can
 * place, colour, draw and serialize. Loading, through the constructor or the ModelName setter,
 * fetches the model from the shared content manager, caches bone transforms, clones each part's
 * BasicEffect, detects transparency, reads bounds from the model's Tag dictionary and computes
 * per-part diffuse colours. Draw renders every part through its clone with camera-relative lights,
 * then resets blend and depth state. ImportModel compiles a source file, copies the output under
 * the content root and loads it as a new Model. Setting Color recomputes the per-part colours.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Reflection;
using System.Linq;
using App.Cameras;
namespace MileNia.GaltaRa.Geometric
{
[Serializable]
public sealed class Model : GeometricObject
{
	private Microsoft.Xna.Framework.Graphics.Model _model;
	private Matrix[] _boneTransforms;
	private Dictionary<BasicEffect,Vector3> _diffuseColors;
	private Dictionary<BasicEffect,BasicEffect> _defEffects;
	private bool _isTransparent;
	/// <summary>
	/// Compared by exact equality in SetDefaultDiffuseColors; only parts whose emissive colour
	/// equals this value take the object's Color.
	/// </summary>
	private Vector3 ChangingEmissive = new Vector3((float)Math.Round(1.0 / 255, 6));
	private string _modelName;
	
	public Model()
	{
	}
		
	public Model(string name, string modelName, Vector3 location)
		: base(name)
	{
		_location = location;
		LoadFromFile(modelName);
	}

	/// <summary>
	/// Must run before Draw, GetModelData or GetVertexPositions, since all of them dereference
	/// _model.
	/// </summary>
	private void LoadFromFile(string modelName)
	{
		_modelName = modelName;
		_model = SceneGlobals.Content.Load<Microsoft.Xna.Framework.Graphics.Model>(_modelName);
		_boneTransforms = new Matrix[_model.Bones.Count];
		// Absolute transforms place each bone in model space, so a mesh needs only its parent
		// bone's entry when drawn.
		_model.CopyAbsoluteBoneTransformsTo(_boneTransforms);
		_defEffects = new Dictionary<BasicEffect,BasicEffect>();
		_diffuseColors = new Dictionary<BasicEffect,Vector3>();
		foreach (ModelMesh mesh in _model.Meshes)
		{
			int parts = mesh.MeshParts.Count;
			for (int i = 0; i < parts; i++)
			{
				ModelMeshPart part = mesh.MeshParts[i];
				BasicEffect basicEffect = part.Effect as BasicEffect;
				if (basicEffect != null)
				{
					// Keyed by the loaded effect so Draw and SetDefaultDiffuseColors can find the
					// clone; parts sharing one effect share one clone.
					_defEffects[basicEffect] = basicEffect.Clone() as BasicEffect;
					if (!_isTransparent && basicEffect.Alpha < 1)
						_isTransparent = true;
				}
			}
		}
		// Throws when Tag holds no dictionary, so the content processor must have filled it.
		this.ReadBounds();
		SetDefaultDiffuseColors();
	}

	[XmlAttribute]
	public string ModelName
	{
		get
		{
			return _modelName;
		}
		set
		{
			// XmlSerializer fills this attribute after the parameterless constructor, so
			// deserializing reloads the whole model.
			LoadFromFile(value);
		}
	}

	public override void LoadContent(GraphicsDevice device)
	{
		base.LoadContent(device);
		ReadBounds();
	}

	public override void ApplyEffect(BasicEffect customEffect)
	{
		// Only the reference is kept; Draw reads its World matrix.
		_effect = customEffect;
	}

	public override bool IsTransparent
	{
		get
		{
			return _isTransparent;
		}
	}

	public override void DrawSelection(BasicEffect basicEffect)
	{
		basicEffect.DiffuseColor = Color.White.ToVector3();
		// Nothing is drawn here; this sets a white diffuse and restores depth writes and opaque
		// blending.
		_device.DepthStencilState = new DepthStencilState
		{
			DepthBufferWriteEnable = true,
		};
		_device.BlendState = BlendState.Opaque;
	}

	public override void Draw(BasicEffect basicEffect)
	{
		this.ApplyEffect(basicEffect);
		Matrix viewTranspose = Matrix.Transpose(basicEffect.View);
		foreach (ModelMesh mesh in _model.Meshes)
		{
			int parts = mesh.MeshParts.Count;
			for (int i = 0; i < parts; i++)
			{
				ModelMeshPart part = mesh.MeshParts[i];
				BasicEffect partEffect = part.Effect as BasicEffect;
				if (partEffect != null)
				{

					BasicEffect effect = _defEffects[partEffect];
					// Applied bone-to-model first, then the object's own transform, then the
					// caller's world.
					effect.World = _boneTransforms[mesh.ParentBone.Index] * AbsoluteTransform * _effect.World;
					effect.View = basicEffect.View;
					effect.Projection = basicEffect.Projection;
					// Selection multiplies colours componentwise: (1,0,0) times (0.5,0.5,0.5)
					// gives (0.5,0,0).
					effect.DiffuseColor = (Selected ? _diffuseColors[partEffect] * basicEffect.DiffuseColor : _diffuseColors[partEffect]);
					effect.LightingEnabled = true;
					effect.EnableDefaultLighting();
					// The transposed view undoes the view rotation, so the three light directions
					// stay fixed relative to the camera.
					effect.DirectionalLight0.Direction = Vector3.Transform(Vector3.Left, viewTranspose);
					effect.DirectionalLight1.Direction = Vector3.Transform(Vector3.Forward, viewTranspose);
					effect.DirectionalLight2.Direction = Vector3.Transform(Vector3.Down, viewTranspose);
					effect.PreferPerPixelLighting = true;
					effect.SpecularPower = 16;

					// Blending on with depth writes off lets surfaces behind a see-through part
					// stay visible.
					if (effect.Alpha < 1)
					{
						_device.BlendState = BlendState.AlphaBlend;
						_device.DepthStencilState = new DepthStencilState
						{
							DepthBufferWriteEnable = false
						};
					}
					GraphicsDevice device = part.VertexBuffer.GraphicsDevice;
					int passes = effect.CurrentTechnique.Passes.Count;
					
					for (int j = 0; j < passes; j++)
					{
						effect.CurrentTechnique.Passes[j].Apply();
						if (part.NumVertices > 0)
						{
							device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
							device.Indices = part.IndexBuffer;

							device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
						}
					}
					// Reset after each part so the next part starts opaque even if this one
					// blended.
					_device.DepthStencilState = new DepthStencilState
					{
						DepthBufferWriteEnable = true,
					};
					_device.BlendState = BlendState.Opaque;
				}
			}
		}
		DrawSelection(basicEffect);
	}

	public static Model ImportModel(string name, Vector3 location, string modelName, string modelDirLoc, bool overwrite)
	{
		Cursor oldCurs = Cursor.Current;
		// The previous cursor is restored on both the success and the failure path.
		Cursor.Current = Cursors.WaitCursor;
		var shortModelName = Path.GetFileNameWithoutExtension(modelName);
		ContentBuilder builder = new ContentBuilder();
		builder.Clear();
		builder.Add(modelName, shortModelName, null, Constants.ModelImporter);
		string str = builder.Build();
		try
		{
			// A non-empty Build result is error text; throwing routes it to the message box below.
			if (!string.IsNullOrEmpty(str))
				throw new Exception(str);
			Directory.CreateDirectory(SceneGlobals.Content.RootDirectory + Constants.Backslash + modelDirLoc);
			// modelDirLoc is joined to the file name with no separator, so "Models\" plus "chair"
			// gives "Models\chair" under the root.
			var dest = SceneGlobals.Content.RootDirectory + Constants.Backslash + modelDirLoc + shortModelName + Constants.XnbExt;
			// With overwrite false an existing file throws, and the method returns null.
			File.Copy(builder.BinariesDir + Constants.Backslash + shortModelName + Constants.XnbExt, dest, overwrite);
			Cursor.Current = oldCurs;
			return new Model(name, modelDirLoc + shortModelName, location);
		}
		catch (Exception ex)
		{
			Cursor.Current = oldCurs;
			MessageBox.Show(ex.Message, Assembly.GetExecutingAssembly().FullName, MessageBoxButtons.OK, MessageBoxIcon.Information);			
		}
		return null;
	}
	
	public Dictionary<string, object> GetModelData()
	{
		// Throws InvalidCastException if Tag is anything but this dictionary type.
		return (Dictionary<string, object>)_model.Tag;
	}

	private void SetDefaultDiffuseColors()
	{
		_diffuseColors.Clear();
		foreach (ModelMesh mesh in _model.Meshes)
		{
			int parts = mesh.MeshParts.Count;
			for (int i = 0; i < parts; i++)
			{
				ModelMeshPart part = mesh.MeshParts[i];
				BasicEffect basicEffect = part.Effect as BasicEffect;
				if (basicEffect != null)
				{
					// A part keeps its original diffuse colour unless a Color is set, the part is
					// opaque and its emissive matches the marker.
					Vector3 def = _color == NoColor || basicEffect.Alpha < 1 || basicEffect.EmissiveColor != ChangingEmissive ? _defEffects[basicEffect].DiffuseColor : _color.ToVector3();
					_diffuseColors[basicEffect] = def;
				}
			}
		}
	}

	public override Color Color
	{
		get
		{
			return _color;
		}
		set
		{
			_color = value;
			SetDefaultDiffuseColors();
			NotifyPropertyChanged();
		}
	}

	public override Vector3[] GetVertexPositions(bool triangles, bool multiplyTransform)
	{
		Dictionary<string, object> curDict = (Dictionary<string, object>)_model.Tag;
		if (curDict == null)
			throw new InvalidOperationException("bounding box not found");
		Vector3[] pts = (Vector3[])curDict[Constants.BoundingPts];
		if (!multiplyTransform)
			return pts;
		List<Vector3> newList = new List<Vector3>();
		for (int i = 0; i < pts.Length; i++)
			newList.Add(Vector3.Transform(pts[i], AbsoluteTransform));
		return newList.ToArray();
	}

	private void ReadBounds()
	{
		Dictionary<string, object> curDict = (Dictionary<string, object>)_model.Tag;
		if (curDict == null)
			throw new InvalidOperationException("bounding box not found");
		// Also called from LoadContent, which refreshes the box after the base class loads.
		_boundingBox = (BoundingBox)curDict[Constants.BoundingBox];
	}
}
}
