// Stand-in for Unity's Input: the mouse button and position and the touch count, fed by the host's script.
namespace UnityEngine
{
	public static class Input
	{
		static bool held, wasHeld, down, up;

		public static Vector3 mousePosition { get; private set; }

		// The host's script: press or release the mouse button (a finger) at a screen point.
		public static void SetMouse(bool pressed, Vector3 position)
		{
			held = pressed;
			mousePosition = position;
		}

		internal static void BeginFrame()
		{
			down = held && !wasHeld;
			up = !held && wasHeld;
			wasHeld = held;
		}

		internal static void Reset()
		{
			held = wasHeld = down = up = false;
			mousePosition = Vector3.zero;
		}

		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }

		public static int touchCount { get { return held || up ? 1 : 0; } }
	}
}
