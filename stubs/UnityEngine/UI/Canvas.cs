// Stand-in for Unity's Canvas (UnityEngine): marks the root of a UI tree; nothing is drawn.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}
}
