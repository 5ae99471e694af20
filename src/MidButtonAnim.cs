/*
 * Scales a fill object in and out with LeanTween to show and hide it, with immediate variants that
 * skip the tween.
 */
using UnityEngine;
using System;

public class MidButtonAnim : MonoBehaviour, IShowable
{
    [SerializeField]
    GameObject fill;

    LTDescr hideTween;

    public void Show(Action onComplete = null)
    {
        // A hide still running is cancelled and the fill hidden, so the show below restarts from
        // scale zero instead of returning early.
        if (hideTween != null)
        {
            LeanTween.cancel(hideTween.id);
            hideTween = null;
            fill.SetActive(false);
        }

        if (fill.activeSelf == true)
        {
            return;
        }

        fill.SetActive(true);
        fill.transform.localScale = Vector3.zero;
        LeanTween.scale(fill, Vector3.one, 0.3f).setEaseOutCubic();
    }

    public void Hide(Action onComplete = null)
    {
        if (fill.activeSelf == false)
        {
            return;
        }

        // The tween is kept so that Show can cancel it partway through.
        hideTween = LeanTween.scale(fill, Vector3.zero, 0.3f).setEaseInCubic().setOnComplete(() =>
        {
            hideTween = null;
            fill.SetActive(false);
        });
    }

    public void ShowImmediately()
    {
        fill.SetActive(true);
        fill.transform.localScale = Vector3.one;
    }

    public void HideImmediately()
    {
        fill.SetActive(false);
    }
}
