// Stand-in for Prime31's P31RestKit namespace: GameOverBoard only has `using P31RestKit;` and uses none of its types, so this empty marker type just makes the namespace exist.
namespace P31RestKit
{
	internal static class NamespaceMarker
	{
	}
}
