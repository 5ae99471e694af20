/*
 * Bridges Unity to a Java plugin on Android. A single persistent component fetches the plugin
 * instance over JNI when it wakes, and its share and clipboard methods pass strings to it. On
 * other platforms the plugin reference stays null and each call does nothing through the
 * null-conditional operator.
 */
using System;
using PM;
using PM.Utils;
using UnityEngine;

public class ValvitixAndroidNative : MonoBehaviour {

    private static ValvitixAndroidNative _instance = null;

    public static ValvitixAndroidNative Instance {

        get {


            // Reuses a component already in the scene before creating one; AddComponent runs
            // Awake, which calls Initialize.
            if (_instance == null) {
                _instance = GameObject.FindObjectOfType<ValvitixAndroidNative> ();
                if (_instance == null) {
                    _instance = new GameObject ("ValvitixAndroidNative").AddComponent<ValvitixAndroidNative> ();
                }

                DontDestroyOnLoad (_instance.gameObject);

            }

            return _instance;
        }
    }

    AndroidJavaObject _plugin = null;

    public void Initialize () {

        PMLogger.Log ("ValvitixAndroidNative Initialize");


        // Off Android the method returns after logging and leaves _plugin null.
        if (Application.platform != RuntimePlatform.Android) {
            return;
        }

        // The class wrapper is disposed after use; only the returned instance is kept.
        using (AndroidJavaClass valvitixAndroidNative = new AndroidJavaClass ("com.tes.aidemandroidnative.MainActivity")) {
            _plugin = valvitixAndroidNative.CallStatic<AndroidJavaObject> ("Instance");
        }


        // enable debug mode
        if (PMLogger.DEBUG) {
            AndroidJavaObject utils;
            using (AndroidJavaClass jc = new AndroidJavaClass ("com.tes.aidemandroidnative.Utils")) {
                utils = jc.CallStatic<AndroidJavaObject> ("instance");
            }
            utils.Call ("DebugMode");
        }



    }

    void Awake () {

        // Renames the object to the type name, matching the object Instance would create.
        gameObject.name = GetType ().ToString ();
        DontDestroyOnLoad (this);

        Initialize ();
    }

    public void OpenSharePanel (string msg, string subject, string panelTitle = "Sharing") {

        _plugin?.Call ("shareText", subject, msg, panelTitle);
    }

    public void OpenSharePanel (string msg, string subject, Texture2D tex, string panelTitle = "Sharing") {

        // EncodeToPNG needs a readable texture; the PNG reaches Java as a Base64 string.
        byte[] bytes = tex.EncodeToPNG ();
        string b64 = Convert.ToBase64String (bytes);

        _plugin?.Call ("shareTextAndPicture", subject, msg, panelTitle, b64);
    }

    public void ShareWithWhatsApp (string msg) {

        _plugin?.Call ("shareViaWhatsApp", msg);
    }

    public void ShareWithSMS (string msg) {

        _plugin?.Call ("shareViaSMS", msg);
    }


    public void CopyToClippboard (string msg) {
        _plugin?.Call ("copyToClipboard", msg);
    }


    public void ShareByFacebook (string msg, string subject, Texture2D tex, string panelTitle = "Sharing") {
        byte[] bytes = tex.EncodeToPNG ();
        string b64 = Convert.ToBase64String (bytes);
        _plugin?.Call ("ShowTweetComposer", msg , b64 , "YOUR_CONSUMER_KEY" , "YOUR_CONSUMER_SECRET");
    } 

}
