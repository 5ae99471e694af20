/*
 * Shows one missions icon: state images faded in and out, a notification badge, level text and
 * bar, and a timer label. The controller pushes values through UpdateView and UpdateTime. Those
 * calls run the initialisation themselves if Unity has not yet called Awake, and the awaked flag
 * keeps it to one run. Update fades the images and disables the component only when no image
 * remains enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionsIcon : MonoBehaviour
{
    public Image[] images;
    private int currentState = 0;

    public float speed = 4;
    Color hideColor,showColor;

    public GameObject notificationObject;
    public Text notificationText;
    public Text levelTxt;
    public Text missionsTime;
    public Image levelProgressBar;

    /// <summary>
    /// -1 marks that no level has been shown yet, so the first UpdateView never triggers particles.
    /// </summary>
    private int currentLevel = -1;

    bool awaked = false;

    void Awake()
    {
        if (awaked)
        {
            return;
        }

        awaked = true;

        showColor = Color.white;
        hideColor = showColor;
        hideColor.a = 0;

        // Null entries are allowed; every loop here skips them.
        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] != null)
            {
                images[i].color = hideColor;
                images[i].enabled = false;
            }
        }

        if (levelProgressBar != null)
        {
            levelProgressBar.fillAmount = 0;
        }
    }

    /// <summary>
    /// Only the first shown image appears fully opaque at once; later ones fade in through Update.
    /// </summary>
    private bool firstHardSet = true;

    private void SetState(int state)
    {
        // The incoming state is replaced with 0, so image 0 is the one selected.
        state = 0;

        if(!awaked)
        {
            Awake();
        }

        currentState = Mathf.Clamp(state, 0, images.Length - 1);
        images[currentState].enabled = true;
        if (firstHardSet)
        {
            firstHardSet = false;
            images[currentState].color = showColor;
        }
        // Re-enables the component so Update runs the fade again.
        enabled = true;
    }

    void SetNotification(int count)
    {
        if(notificationObject!=null)
        {
            notificationObject.SetActive(count > 0);
            // The count is written even when zero, while the badge is hidden.
            notificationText.text = count + string.Empty;
        }
    }

    public void UpdateView(int state, int notificationCount, int levelNo)
    {
        if (!awaked)
        {
            Awake();
        }

        if (currentLevel == -1)
        {

        }
        else if(currentLevel != levelNo && levelTxt != null)
        {
            Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
            if(screenRect.Contains(levelTxt.rectTransform.position))
            {
                ParticlesManager.Instance.ShowParticles(Color.yellow, levelTxt.transform.position, 50);
            }
        }

        currentLevel = levelNo;

        if (levelTxt != null)
        {
            // Fixed "LVL" label, not passed through Translator.
            levelTxt.text = "LVL <color=#ffff00ff>" + levelNo + "</color>";
        }

        SetNotification(notificationCount);
        SetState(state);

        if (levelProgressBar != null)
        {
            levelProgressBar.fillAmount = MissionsManager.Instance.PlayerLevelUpProgres;
        }
    }

    public void UpdateTime(string timeString)
    {
        if (!awaked)
        {
            Awake();
        }

        if (missionsTime!=null)
        {
            missionsTime.text = timeString;
        }
    }

    void Update()
    {
        bool allSmoothed = true;

        for (int i = 0; i < images.Length; i++)
        {
            if (images[i] != null)
            {
                if (images[i].enabled)
                {
                    if (i == currentState)
                    {
                        // The current image eases toward opaque by a fraction of deltaTime × speed
                        // per frame.
                        images[i].color = Color.Lerp(images[i].color, showColor, Time.deltaTime * speed);
                    }
                    else
                    {
                        images[i].color = Color.Lerp(images[i].color, hideColor, Time.deltaTime * speed);

                        // Faded images are disabled below 5% alpha so they stop counting as
                        // active.
                        if (images[i].color.a < 0.05f)
                        {
                            images[i].enabled = false;
                        }
                    }

                    allSmoothed = false;
                }
            }
        }

        if (allSmoothed)
        {
            enabled = false;
        }
    }
}
