/*
 * A generic tutorial slide that plays a video clip into a render texture shown by a RawImage, with
 * a caption underneath. It extends the base panel's slide animations by starting playback once the
 * slide-in finishes. If the clip is not yet prepared, playback waits for the preparation event.
 * The render texture is created in Initialize and released in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoTutorialSubPanel : VideoTutorialSubPanelBase
{
    [SerializeField] VideoPlayer videoPlayer;

    [SerializeField] Text text;

    RenderTexture renderTexture;

    /// <summary>
    /// Setup is skipped when every clip has already been seen. The controller's ShowExplicit calls
    /// Initialize itself later.
    /// </summary>
    protected override void Awake()
    {
        if (!VideoTutorialController.AllClipsShown)
        {
            Initialize();
        }
    }

    public override void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        var canvasWidth = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.width;
        // On that device flag a fixed width replaces the measured canvas width for the offscreen
        // positions.
        if (SafeAreaController.Instance.IsIphoneX)
        {
            canvasWidth = 1125;
        }

        offscreenLeft = new Vector3(-canvasWidth, 0, 0);
        offscreenRight = new Vector3(canvasWidth, 0, 0);

        var player = GetComponentInChildren<VideoPlayer>();

        var rawImg = GetComponentInChildren<RawImage>();

        // Created in code with no depth buffer. The RawImage and the child player share it, so the
        // decoded frames appear in the UI.
        renderTexture = new RenderTexture(870, 1024, 0, RenderTextureFormat.ARGB32);
        rawImg.texture = renderTexture;
        
        player.targetTexture = renderTexture;
    }

    /// <summary>
    /// The texture was created in code, so it is released and destroyed here to free its GPU
    /// memory.
    /// </summary>
    void OnDestroy()
    {
        if (renderTexture != null)
        {
            renderTexture.Release();
            Destroy(renderTexture);
        }
    }

    public override void SetData(VideoClip clip, string description)
    {
        videoPlayer.clip = clip;

        // Preparation starts only for a non-null clip, so decoding can overlap the slide-in
        // animation.
        if (videoPlayer.clip != null)
        {
            videoPlayer.Prepare();
        }

        text.text = description;
    }

    public override void SlideIn(Action callback = null)
    {
        gameObject.SetActive(true);
        transform.localPosition = offscreenRight;
        // Playback waits for the one-second slide to finish. If the clip is still preparing,
        // PlayVideo runs once it is ready.
        LeanTween.moveLocal(gameObject, basePos, 1.0f).setEaseInOutCubic().setOnComplete(() =>
        {
            if (videoPlayer.isPrepared)
            {
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.prepareCompleted += PlayVideo;
            }

            if (callback != null)
            {
                callback.Invoke();
            }
        });
    }

    public override void SlideInLeft(Action callback = null)
    {
        gameObject.SetActive(true);
        transform.localPosition = offscreenLeft;
        LeanTween.moveLocal(gameObject, basePos, 1.0f).setEaseInOutCubic().setOnComplete(() =>
        {
            if (videoPlayer.isPrepared)
            {
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.prepareCompleted += PlayVideo;
            }

            if (callback != null)
            {
                callback.Invoke();
            }
        });
    }

    /// <summary>
    /// Unsubscribes itself, so it handles only the one preparation it was waiting for.
    /// </summary>
    public void PlayVideo(VideoPlayer source)
    {
        source.Play();
        source.prepareCompleted -= PlayVideo;
    }

    /// <summary>
    /// Exit to the left, used for forward navigation. The panel is deactivated after moving, which
    /// also stops its video from rendering.
    /// </summary>
    public override void SlideOut(Action callback = null)
    {
        transform.localPosition = basePos;
        LeanTween.moveLocal(gameObject, offscreenLeft, 1.0f).setEaseInOutCubic().setOnComplete(() =>
        {
            gameObject.SetActive(false);

            if (callback != null)
            {
                callback.Invoke();
            }
        });
    }

    public override void SlideOutRight(Action callback = null)
    {
        transform.localPosition = basePos;
        LeanTween.moveLocal(gameObject, offscreenRight, 1.0f).setEaseInOutCubic().setOnComplete(() =>
        {
            gameObject.SetActive(false);

            if (callback != null)
            {
                callback.Invoke();
            }
        });
    }
}
