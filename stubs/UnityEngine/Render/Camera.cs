// Stand-in for Unity's Camera (UnityEngine): its settings, and the projection between world and screen
// (perspective by vertical field of view, or orthographic by half height) from its transform and the
// screen's aspect; Render draws nothing.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3 }

	public class Camera : Behaviour
	{
		const float nearClipPlane = 0.3f;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public RenderTexture targetTexture { get; set; }

		// Draws the camera's view into its target: nothing is drawn.
		public void Render() { }

		float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// Half the view's height and width at a distance in front of the camera.
		Vector2 HalfSize(float distance)
		{
			float h = orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
			return new Vector2(h * PixelWidth / PixelHeight, h);
		}

		// Screen pixels from the bottom left; z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfSize(local.z);
			return new Vector3((local.x / half.x + 1f) * 0.5f * PixelWidth, (local.y / half.y + 1f) * 0.5f * PixelHeight, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfSize(position.z);
			var local = new Vector3((position.x / PixelWidth * 2f - 1f) * half.x, (position.y / PixelHeight * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		// From the near plane through the screen point (along the view for an orthographic camera).
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}
	}
}
