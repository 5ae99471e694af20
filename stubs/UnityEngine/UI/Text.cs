// Stand-in for Unity UI's Text (UnityEngine.UI): the string and font size it shows (what a run prints).
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}
}
