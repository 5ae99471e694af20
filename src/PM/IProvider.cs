using UnityEngine;

// a service the platform plugin manager starts (crash reports, ads ...)
public interface IProvider {
    bool IsProviderEnable { get; set; }

    // raised when the app comes back from the background because of the provider itself (not the user)
    event AdAction FalseBackFromBackgroundEvent;

    void Initialize(Transform parent, string[] ids);
}
