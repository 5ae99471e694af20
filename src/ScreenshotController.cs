/*
 * Captures a square screenshot of the game for sharing and controls when the share button appears.
 * When sharing is enabled in config, TakeScreenshot starts a coroutine that renders the background
 * camera and then a copy of the main 3D camera into a temporary render texture. It reads the
 * result into a Texture2D shown in a RawImage, writes it as PNG to persistent storage, and waits
 * for the file size to settle before invoking the completion or failure callback. The texture is
 * kept until the next game start, and whether it exists decides if the share button is shown.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

public class ScreenshotController : MonoBehaviour
{
    #region Singleton
    static ScreenshotController instance;

    /// <summary>
    /// Finds the controller on first use and caches it; returns null if none is in the scene.
    /// </summary>
    public static ScreenshotController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<ScreenshotController>();
            }
            return instance;
        }
    }
    #endregion

    public ScreenshotButton screenshotButton;

    [SerializeField]
    Camera mainCamera3D;
    [SerializeField]
    Camera bgCamera;

    [SerializeField]
    Camera screenshotCamera3D;

    [SerializeField]
    RawImage image3dRender;

    private RenderTexture screenshotRenderTexture;

    Texture2D screenshotTexture;

    /// <summary>
    /// Static, so the path is shared across instances; it is set on each TakeScreenshot and cleared
    /// to empty when encoding or writing fails.
    /// </summary>
    private static string screenshotPath;

    Vector2 screenshotSize = new Vector2(512, 512);

    RenderTexture tmpTexture;
    float tmpScaleFactor;

    public Transform particlesTarget;

    /// <summary>
    /// Callbacks invoked when a capture finishes; each is skipped if it is unset.
    /// </summary>
    UnityAction<Texture2D> onScreenShotCompleted;
    UnityAction onScreenShotFail;

    public string ScreenshotPath
    {
        get
        {
            return screenshotPath;
        }
    }

    void Start()
    {
        screenshotCamera3D.enabled = false;

        GameManager.Instance.OnGameStart += HandleOnGameStart;

        // Releases any render texture left over from a previous capture.
        DisposeRenderTexture();
    }

    bool shareButtonIsShown;

    /// <summary>
    /// A new game drops the previous screenshot so the share button is not offered for it.
    /// </summary>
    void HandleOnGameStart()
    {
        shareButtonIsShown = false;
        ClearScreenshotTextures();
    }

    void ClearScreenshotTextures()
    {
        if (screenshotTexture != null)
        {
            Destroy(screenshotTexture);
        }

        screenshotTexture = null;

        // Unloads assets that are no longer referenced, freeing the memory of the destroyed
        // texture.
        Resources.UnloadUnusedAssets();
    }

    public void TakeScreenshot(float delay = 0f)
    {
        if (!ParametersFromConfig.SHOW_SHARE_BUTTON)
        {
            return;
        }

        screenshotPath = Path.Combine(Application.persistentDataPath, "screenshot.png");

        // Restarts the capture by name, so a newer request replaces one still waiting out its
        // delay.
        StopCoroutine("TakeScreenShotCouritine");
        StartCoroutine("TakeScreenShotCouritine", delay);
    }

    IEnumerator TakeScreenShotCouritine(float delay)
    {
        if (delay > 0)
        {
            // Realtime wait, so time scale does not affect the delay.
            yield return new WaitForSecondsRealtime(delay);
        }

        CreateRenderTexture((int)screenshotSize.x, (int)screenshotSize.y);

        // Waits one frame after creating the render texture before rendering into it.
        yield return null;

        screenshotTexture = PerformRender((int)screenshotSize.x, (int)screenshotSize.y);

        image3dRender.texture = screenshotTexture;

        try
        {
            // Encode texture into PNG
            var bytes = screenshotTexture.EncodeToPNG();

            File.WriteAllBytes(screenshotPath, bytes);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("[DoGo] SHARE ::: texture for share EX: " + ex.Message);
            screenshotTexture = null;
            // An empty path marks failure and skips the file wait below, and the null texture
            // sends control to the failure callback.
            screenshotPath = string.Empty;
        }

        DisposeRenderTexture();

        if (!string.IsNullOrEmpty(screenshotPath))
        {
            // Polls each frame until the file exists, then until two polls in a row see the same
            // length, and treats that as the end of the write.
            do
            {
                yield return null;
            } while (!File.Exists(screenshotPath));

            long size = -1;
            bool fileIsSaved = false;

            while (!fileIsSaved)
            {
                FileInfo info = new FileInfo(screenshotPath);

                if (info.Exists)
                {
                    if (size == info.Length)
                    {
                        fileIsSaved = true;
                    }

                    size = info.Length;
                }

                yield return null;
            }
        }

        if (screenshotTexture == null)
        {
            if (onScreenShotFail != null)
            {
                onScreenShotFail.Invoke();
            }
        }
        else
        {
            if (onScreenShotCompleted != null)
            {
                onScreenShotCompleted.Invoke(screenshotTexture);
            }
        }
    }

    /// <summary>
    /// Bilinear resample: each output pixel samples the source at its normalised position; for
    /// example, pixel 256 of 512 samples at 0.5.
    /// </summary>
    private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
        float incX = (1.0f / (float)targetWidth);
        float incY = (1.0f / (float)targetHeight);

        for (int i = 0; i < result.height; ++i)
        {
            for (int j = 0; j < result.width; ++j)
            {
                Color newColor = source.GetPixelBilinear((float)j / (float)result.width, (float)i / (float)result.height);
                result.SetPixel(j, i, newColor);
            }
        }
        result.Apply();
        return result;
    }

    private void CreateRenderTexture(int width, int height)
    {
        DisposeRenderTexture();
        // The 24-bit depth buffer lets the 3D camera depth-test while rendering.
        screenshotRenderTexture = new RenderTexture(width, height, 24);
        screenshotRenderTexture.autoGenerateMips = false;
    }

    private void DisposeRenderTexture()
    {
        if (screenshotRenderTexture != null)
        {
            screenshotRenderTexture.DiscardContents();
            screenshotRenderTexture.Release();
            Destroy(screenshotRenderTexture);
            screenshotRenderTexture = null;
        }
    }

    /// <summary>
    /// Order matters: the background is drawn first and the 3D scene over it in the same texture,
    /// before ReadPixels copies from the active render texture.
    /// </summary>
    private Texture2D PerformRender(int width, int height)
    {
        // Now make a new texture and read the pixels into it from the 'active' texture, aka the texture we just rendered to.
        Texture2D screenShotFromRraw = new Texture2D(width, height, TextureFormat.RGB24, false);

        RenderTexture.active = screenshotRenderTexture;

        bgCamera.targetTexture = screenshotRenderTexture;
        bgCamera.Render();
        bgCamera.targetTexture = null;

        screenshotCamera3D.enabled = true;
        screenshotCamera3D.depth = mainCamera3D.depth;
        // Copies the main camera's pose but narrows the field of view to 70%, so 60 degrees
        // becomes 42 and the scene is framed more tightly.
        screenshotCamera3D.fieldOfView = mainCamera3D.fieldOfView * 0.7f;
        screenshotCamera3D.transform.position = mainCamera3D.transform.position;
        screenshotCamera3D.transform.rotation = mainCamera3D.transform.rotation;

        screenshotCamera3D.targetTexture = screenshotRenderTexture;
        screenshotCamera3D.Render();
        screenshotCamera3D.targetTexture = null;

        screenshotCamera3D.enabled = false;

        // The x offset is half the gap between the configured width and the requested width; equal
        // sizes, as passed here, give 0.
        screenShotFromRraw.ReadPixels(new Rect((screenshotSize.x - width) / 2, 0, width, height), 0, 0);
        screenShotFromRraw.Apply();

        RenderTexture.active = null;

        return screenShotFromRraw;
    }

    /// <summary>
    /// Shows the button only when sharing is enabled and a texture was captured; it plays a sound
    /// and particles and records the showing so HandleShowGameOverBoard can show it again.
    /// </summary>
    public void ShowShareButtonIfNeed()
    {
        if (ParametersFromConfig.SHOW_SHARE_BUTTON)
        {
            if (screenshotTexture != null)
            {
                shareButtonIsShown = true;

                screenshotButton.ShowPreviewButton();
                SoundManager.Instance.Play(SoundManager.Sound.screenshotButtonSound);

                ParticlesManager.Instance.ShowParticles(Color.white, particlesTarget.position, 80);
            }
        }
    }
    
    /// <summary>
    /// Shows the preview again only if it was shown since the last game start and the texture still
    /// exists.
    /// </summary>
    public void HandleShowGameOverBoard()
    {
        if (shareButtonIsShown)
        {
            if (screenshotTexture != null)
            {
                screenshotButton.ShowPreviewButton();
            }
        }
    }

    public void HideShareButton()
    {
        screenshotButton.Hide();
    }

    public void ShareButton()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        screenshotButton.OnClick();
    }

    /// <summary>
    /// Both back methods return the button to preview; this one goes through GameManager's back
    /// action, and the silent one only steps BoardManager back.
    /// </summary>
    public void BackFromShareBoard()
    {
        screenshotButton.ShowPreviewButton();
        GameManager.Instance.BackButton();
    }

    public void BackFromShareBoardSilent()
    {
        screenshotButton.ShowPreviewButton();
        BoardManager.Instance.BackBoard();
    }
}
