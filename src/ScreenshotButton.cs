/*
 * Animates a share button between hidden, preview and close-up poses. Each state indexes the
 * eulerRots, locPoss and locScale arrays by its enum value, so each array needs an entry per
 * state. Hiding snaps to pose 0 and deactivates the object, while the two visible states set
 * targets that Update eases toward. A click in preview moves to close-up and opens the share
 * board, and a click in close-up opens the share sheet.
 */
using UnityEngine;

public class ScreenshotButton : MonoBehaviour
{
    enum State
    { 
        hide,
        showPreview,
        closeUp,
        LENGTH
    }

    [SerializeField]
    State myState;

    public Vector3[] eulerRots;
    public Vector3[] locPoss;
    public Vector3[] locScale;

    float speed = 12;

    Transform trans;
    Quaternion targetQuat;
    Vector3 targetPos;
    Vector3 targerScale;

    void Start()
    {
        trans = transform;
        
        SwitchState(State.hide);
    }

    public void ShowPreviewButton()
    {
        if (myState != State.showPreview)
        {
            SwitchState(State.showPreview);
        }
    }

    public void ShowCloseUp()
    {
        if (myState != State.closeUp)
        {
            SwitchState(State.closeUp);
        }
    }

    public void Hide()
    {
        if (myState != State.hide)
        {
            SwitchState(State.hide);
        }
    }

    void SwitchState(State toState)
    {
        // The public show and hide methods call this only when the state actually changes, so a
        // repeated request does not restart the motion.
        myState = toState;

        switch (myState)
        {
            case State.hide:
                trans.localRotation = Quaternion.Euler(eulerRots[(int)myState]);
                trans.localPosition = locPoss[(int)myState];
                trans.localScale = locScale[(int)myState];


                this.enabled = false;
                gameObject.SetActive(false);
                break;

            case State.showPreview:
            case State.closeUp:
                gameObject.SetActive(true);

                targetQuat = Quaternion.Euler(eulerRots[(int)myState]);
                targetPos = locPoss[(int)myState];
                targerScale = locScale[(int)myState];

                this.enabled = true;
                break;
        }
    }

    void Update()
    {
        // Uses unscaled time so the motion runs even when the game is paused or slowed; with speed
        // 12 at 60 fps, each frame closes about 20% of the remaining gap.
        trans.localRotation = Quaternion.Lerp(trans.localRotation, targetQuat, speed * Time.unscaledDeltaTime);
        trans.localPosition = Vector3.Lerp(trans.localPosition, targetPos, speed * Time.unscaledDeltaTime);
        trans.localScale = Vector3.Lerp(trans.localScale, targerScale, speed * Time.unscaledDeltaTime);

        // Finishes once the position is within 1 unit, snapping all three values and stopping
        // updates; rotation and scale are not checked.
        if (Vector3.Distance(trans.localPosition, targetPos) < 1)
        {
            trans.localRotation = targetQuat;
            trans.localPosition = targetPos;
            trans.localScale = targerScale;

            this.enabled = false;
        }
    }

    public void OnClick()
    {
        switch (myState)
        {
            case State.showPreview:
                ShowCloseUp();
                BoardManager.Instance.SwitchBoard(BoardManager.Board.share);
                break;

            case State.closeUp:
                PluginsBinding.Instance.ShowShare();
                break;
        }
    }
}
