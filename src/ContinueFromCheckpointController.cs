/*
 * After some game overs, offers to continue the level from its checkpoint by watching a video ad,
 * with a countdown that falls through to the game-over board. CanShow decides and counts, and Show
 * switches to the board and starts the countdown. The video callbacks then either continue the
 * level or go on to the game-over board.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ContinueFromCheckpointController : MonoBehaviour
{
    private static ContinueFromCheckpointController instance;
    public static ContinueFromCheckpointController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(ContinueFromCheckpointController)) as ContinueFromCheckpointController;

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    public Text countdownTxt;

    // game overs past the checkpoint, the board shows on every GAME_CONTINUE_FROM_CHECKPOINT_VIDEOAD_INTERWAL-th
    private int checkpointGameOvers = 0;

    /// <summary>
    /// Each call that passes the win, checkpoint and config checks counts one game over, so call it
    /// once per game over. With an interval of 3, the board is offered on the 3rd, 6th, 9th such
    /// game over, and only when a checkpoint video is available.
    /// </summary>
    public bool CanShow()
    {
        if (GameManager.Instance.levelWin || GameManager.Instance.gameOverType == GameManager.GameOverType.pauseMenu)
        {
            return false;
        }

        int checkpointPercent = LevelManager.Instance.currentLevelInfo.checkpointPercent;
        if (checkpointPercent <= 0 || GameplayProgressController.Instance.currentProgress < checkpointPercent)
        {
            return false;
        }

        int interval = ParametersFromConfig.GAME_CONTINUE_FROM_CHECKPOINT_VIDEOAD_INTERWAL;
        if (interval <= 0 || ParametersFromConfig.GAME_CONTINUE_FROM_CHECKPOINT_BOARD_TIME_IN_SEC <= 0)
        {
            return false;
        }

        checkpointGameOvers++;

        return checkpointGameOvers % interval == 0 &&
            PluginsBinding.Instance.IsVideoAvailable(PluginsBinding.BonusType.checkpoint);
    }

    public void Show()
    {
        BoardManager.Instance.SwitchBoard(BoardManager.Board.continueFromCheckpoint);

        StopCoroutine("Countdown");
        StartCoroutine("Countdown");
    }

    private IEnumerator Countdown()
    {
        // Counts down in real time, one second per tick, so it keeps running while the game is
        // paused.
        for (int sec = ParametersFromConfig.GAME_CONTINUE_FROM_CHECKPOINT_BOARD_TIME_IN_SEC; sec > 0; sec--)
        {
            countdownTxt.text = sec.ToString();
            yield return new WaitForSecondsRealtime(1f);
        }

        ShowGameOverBoard();
    }

    public void WatchVideoButton()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        StopCoroutine("Countdown");
        PluginsBinding.Instance.ShowVideo(PluginsBinding.BonusType.checkpoint, 0f);
    }

    public void NoThanksButton()
    {
        SoundManager.Instance.Play(SoundManager.Sound.buttonDown);
        StopCoroutine("Countdown");
        ShowGameOverBoard();
    }

    public void VideoWatchedSuccess()
    {
        GameManager.Instance.GameContinueCurrentLevel();
    }

    public void VideoWatchFailOrCancel()
    {
        ShowGameOverBoard();
    }

    /// <summary>
    /// This guard stops a late countdown end or a failed video from opening the game-over board
    /// after the player has already left this board.
    /// </summary>
    private void ShowGameOverBoard()
    {
        if (BoardManager.Instance.currentBoard == BoardManager.Board.continueFromCheckpoint)
        {
            GameOverBoard.Instance.Show();
        }
    }
}
