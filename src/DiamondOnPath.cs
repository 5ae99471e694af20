using UnityEngine;

/// <summary>
/// A diamond lying on the brick at onPercent of the level's path; the ball collects it by rolling onto that brick.
/// </summary>
public class DiamondOnPath : MonoBehaviour
{
    private int onPercent;
    private int sceneDiamondID;
    private Brick brick;

    public void Init(int percent, int id)
    {
        onPercent = percent;
        sceneDiamondID = id;
    }

    public void ShowOnPath()
    {
        brick = SceneLookManager.Instance.GetBrickWithDepth(Mathf.FloorToInt(SceneLookManager.Instance.levelBricksCount * onPercent / 100f));

        if (brick == null)
        {
            return;
        }

        transform.position = brick.posCenter;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        brick = null;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (brick != null && PlayerMovingTowards.Instance.currentPlayerBrick == brick)
        {
            SceneDiamondsRewardManager.Instance.AddDiamondOnPath(sceneDiamondID, ParticlesManager.Instance.MainWorldToCameraWorldPosition(transform.position));
            Hide();
        }
    }
}
