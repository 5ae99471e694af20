// Stand-in for Unity's Vector4 (UnityEngine): a plain four-float value, as the game uses it.
namespace UnityEngine
{
	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		// As Unity: shader vector setters take Vector4 and the game hands them Vector3s.
		public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
	}
}
