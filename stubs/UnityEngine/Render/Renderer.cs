// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, TextMesh, MeshFilter and
// MaterialPropertyBlock (UnityEngine) with the UnityEngine.Rendering enums they take: what they would draw
// is kept (enabled, materials, colours, text, meshes, property blocks); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
	public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
	public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats;
		// The material this renderer copied for itself on first use of .material (a clone must copy again).
		[NonSerialized] Material ownCopy;
		MaterialPropertyBlock block;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public bool isPartOfStaticBatch { get { return false; } }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
		public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
		public bool receiveShadows { get; set; } = true;

		// A scene's renderer always has its material; one the repo lacks is a blank placeholder.
		Material[] Mats
		{
			get
			{
				if (mats == null) mats = new[] { new Material(Shader.Find("Standard")) { name = gameObject.name } };
				return mats;
			}
		}

		public Material sharedMaterial
		{
			get { return Mats.Length > 0 ? Mats[0] : null; }
			set { mats = new[] { value }; }
		}

		// As Unity: the first use gives this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null || shared == ownCopy) return shared;
				ownCopy = new Material(shared) { name = shared.name + " (Instance)" };
				Mats[0] = ownCopy;
				return ownCopy;
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				if (Mats.Length > 0) _ = material;
				return (Material[])Mats.Clone();
			}
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(block); }
		// Kept as a copy, so a clone of this renderer never shares a block that changes.
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block = new MaterialPropertyBlock();
			block.CopyFrom(properties);
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public class MeshFilter : Component
	{
		// The mesh this filter copied for itself on first use of .mesh (a clone must copy again).
		[NonSerialized] Mesh ownCopy;

		public Mesh sharedMesh { get; set; }

		// As Unity: the first use gives this filter its own copy of the shared mesh (a new mesh if none).
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null) sharedMesh = ownCopy = new Mesh();
				else if (sharedMesh != ownCopy) sharedMesh = ownCopy = Object.Instantiate(sharedMesh);
				return ownCopy;
			}
			set { sharedMesh = ownCopy = value; }
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string name, Color value) { colors[name] = value; }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			colors.Clear();
			if (other != null) foreach (var pair in other.colors) colors[pair.Key] = pair.Value;
		}
	}
}
