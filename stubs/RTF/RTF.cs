// Stand-in for the RTF library's namespace: Console.cs only has `using RTF;` (the log is written by PM.Utils.PMRTFTool), so this empty marker type just makes the namespace exist.
namespace RTF
{
	internal static class NamespaceMarker
	{
	}
}
