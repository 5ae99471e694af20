/// <summary>
/// Holds the build's version string and a flag that marks development builds.
/// </summary>
public class PMVersion  {
    public const string Version = "2.60.0";
    public const bool IsDevelopment = true;


}
