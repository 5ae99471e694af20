using UnityEngine;
using System;

public class MidButtonAnim : MonoBehaviour, IShowable
{
    [SerializeField]
    GameObject fill;

    public void Show(Action onComplete = null)
    {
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

        LeanTween.scale(fill, Vector3.zero, 0.3f).setEaseInCubic().setOnComplete(() =>
        {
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
