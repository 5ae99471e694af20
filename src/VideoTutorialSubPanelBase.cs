/*
 * A slide panel that animates between the centre of its parent and positions one canvas width to
 * either side using LeanTween. The offscreen positions are computed once in Initialize from the
 * parent canvas width. The four slide methods all take one second and run an optional callback
 * when the tween completes. The controller uses that callback to unlock input.
 */
using System;
using UnityEngine;

public class VideoTutorialSubPanelBase : MonoBehaviour
{
    /// <summary>
    /// The local position of a visible slide.
    /// </summary>
    protected readonly Vector3 basePos = Vector3.zero;
    protected Vector3 offscreenLeft;
    protected Vector3 offscreenRight;
    protected bool initialized;

    /// <summary>
    /// Setup is skipped when every tutorial clip has been seen. ShowExplicit then calls Initialize
    /// before any slide moves.
    /// </summary>
    protected virtual void Awake()
    {
        if (!VideoTutorialController.AllClipsShown)
        {
            Initialize();
        }
    }

    public virtual void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        var canvasWidth = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.width;
        if (SafeAreaController.Instance.IsIphoneX)
        {
            canvasWidth = 1125;
        }
        
        offscreenLeft = new Vector3(-canvasWidth, 0, 0);
        offscreenRight = new Vector3(canvasWidth, 0, 0);
    }

    /// <summary>
    /// A no-op for panels whose content is fixed. The video sub-panel overrides it.
    /// </summary>
    public virtual void SetData(UnityEngine.Video.VideoClip clip, string description)
    {
        
    }

    /// <summary>
    /// Enters from the right, used when moving forward.
    /// </summary>
    public virtual void SlideIn(Action callback = null)
    {
        gameObject.SetActive(true);
        transform.localPosition = offscreenRight;
        LeanTween.moveLocal(gameObject, basePos, 1.0f).setEaseInOutCubic().setOnComplete(() => {
            if (callback != null) {
                callback();
            }
        });
    }

    /// <summary>
    /// Enters from the left, used when moving back.
    /// </summary>
    public virtual void SlideInLeft(Action callback = null)
    {
        gameObject.SetActive(true);
        transform.localPosition = offscreenLeft;
        LeanTween.moveLocal(gameObject, basePos, 1.0f).setEaseInOutCubic().setOnComplete(() => {
            if (callback != null) {
                callback();
            }
        });
    }

    public virtual void SlideOut(Action callback = null)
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

    /// <summary>
    /// Exit to the right, used when moving back. The panel is deactivated only after the tween
    /// ends.
    /// </summary>
    public virtual void SlideOutRight(Action callback = null)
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

    public void ShowImmediately()
    {
        transform.localPosition = basePos;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides with no animation and no callback. Show and ShowExplicit use it to clear panels that
    /// should not be visible.
    /// </summary>
    public void HideImmediately()
    {
        gameObject.SetActive(false);
    }
}
