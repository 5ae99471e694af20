/// <summary>
/// Debug start of a level: AUTO_INPUT gives the player one tap without input.
/// </summary>
public static class DebugStartFrom
{
    public static bool AUTO_INPUT = false;
}
