// Stand-in for Unity UI's RawImage (UnityEngine.UI): the texture it shows.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}
}
