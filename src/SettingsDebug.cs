/*
 * Provides a hidden debug gesture that clears saved prefs. While the component is enabled on a
 * permitted device, holding four or more touches for over 3.5 seconds opens a confirmation popup;
 * confirming deletes all prefs and shows a notice for 3 seconds. Settings turns the watcher on and
 * off with its panel, using the component's enabled flag to gate Update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingsDebug : MonoBehaviour
{
    public static bool disableGUI = false;

    public GameObject popupObj;
    public GameObject prefsClearedObj;

    private bool allowDebug;

    private float startCheckTime;

    void Start()
    {
        // Permits debugging on devices whose name contains either of two fixed substrings, or in
        // any development build. Otherwise the gesture handlers return early.
        allowDebug = SystemInfo.deviceName.Contains("GalmeLor") || SystemInfo.deviceName.Contains("Tester") || Debug.isDebugBuild;

        popupObj.SetActive(false);
        prefsClearedObj.SetActive(false);
        // Stays disabled until Settings shows its panel, so Update does not run before then.
        enabled = false;
    }

    public void StartCheckingPrefsClear()
    {
        popupObj.SetActive(false);
        prefsClearedObj.SetActive(false);
        enabled = true;
    }

    public void StopCheckingPrefsClear()
    {
        enabled = false;
    }

    void Update()
    {
        if (!allowDebug)
        {
            return;
        }
        // startCheckTime is reset on every frame with fewer than four touches, so it marks when
        // the current hold began. For a hold starting at 10.0 s, the popup opens on the first
        // frame after 13.5 s.
        if (Input.touchCount >= 4)
        {
            if (startCheckTime + 3.5f < Time.time)
            {
                ShowPopup();
            }
        }
        else
        {
            startCheckTime = Time.time;
        }
    }

    void ShowPopup()
    {
        if (!allowDebug)
        {
            return;
        }
        // Disabling the component stops Update from reopening the popup every frame while it is
        // shown.
        enabled = false;
        popupObj.SetActive(true);
    }

    void HidePopup()
    {
        if (!allowDebug)
        {
            return;
        }
        enabled = true;
        popupObj.SetActive(false);
    }

    public void PopupOk()
    {
        if (!allowDebug)
        {
            return;
        }
        GameDataManager.PlayerPrefsDeleteAll();
        HidePopup();
        prefsClearedObj.SetActive(true);
        // Invoke finds the method by its name string, so renaming HidePrefsCleared would stop this
        // call from finding it.
        Invoke("HidePrefsCleared", 3);
    }

    void HidePrefsCleared()
    {
        if (!allowDebug)
        {
            return;
        }
        prefsClearedObj.SetActive(false);
    }

    public void PopupNo()
    {
        if (!allowDebug)
        {
            return;
        }
        HidePopup();
    }

    public Text enableDisableGUIButtonText;
    public void EnableDisableGUI()
    {
        // disableGUI is static and shared, and this toggle runs without the allowDebug check.
        disableGUI = !disableGUI;
        if (disableGUI)
        {
            enableDisableGUIButtonText.text = "GUI: off";
        }
        else
        {
            enableDisableGUIButtonText.text = "GUI: on";
        }
    }
}
