// Stand-in for Unity's LayerMask (UnityEngine): a bit mask of layers, with the project's layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers plus the user layers the game asks for by name.
		static readonly string[] names =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"ShopOrtho", "BricksForLevelInit",
		};

		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };

		public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
