/// <summary>
/// Holds an ad's name, set once by the constructor and exposed only through a read-only property.
/// </summary>
public class Ad {
	private string 			adName;

	public Ad(string name) {
		adName 			= name;     
	}

	public string Name {
		get {
			return adName;
		}
	}
}
