// Stand-in for Unity UI's Image (UnityEngine.UI): fill amount and direction of a filled image.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public float fillAmount = 1f;
		public bool fillClockwise = true;
	}
}
