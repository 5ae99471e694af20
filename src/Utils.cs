/*
 * Small transform and rendering helpers: SetLayerRecursive assigns a layer depth-first to an
 * object and all its descendants, ResetTransform restores identity local values, and
 * AddMeshRenderer adds a renderer with shadows and probes off.
 */
using UnityEngine;

public static class Utils 
{
	public static void SetLayerRecursive(Transform trans, int layer)
	{
		trans.gameObject.layer = layer;

		int count = trans.childCount;
		for (int i = 0; i < count; i++)
		{
			SetLayerRecursive(trans.GetChild(i), layer);
		}
	}

	public static void ResetTransform(Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	public static MeshRenderer AddMeshRenderer(GameObject gameObject, Material sharedMaterial)
	{
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		meshRenderer.receiveShadows = false;
		// Assigning sharedMaterial keeps the material asset shared instead of making a
		// per-renderer copy.
		meshRenderer.sharedMaterial = sharedMaterial;
		return meshRenderer;
	}
}
