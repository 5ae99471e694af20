/*
 * Tracks the current menu board. Each switch hides the old BoardAnim, shows the new one and keeps
 * a back history, so BackBoard retraces the player's path. The boards array is indexed by the
 * Board enum, so its order has to match the enum's order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoardManager : MonoBehaviour
{
    private static BoardManager instance;
    public static BoardManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(BoardManager)) as BoardManager;

                if (instance == null)
                {
                    return null;
                }
            }
            return instance;
        }
    }

    // boards[(int)board] is the board's BoardAnim
    public enum Board
    {
        levelSelect,
        gameplay,
        gameOver,
        settings,
        shop,
        pause,
        loading,
        energy,
        missions,
        waitingForIAP,
        tutorial,
        languages,
        videoTutorial,
        rateMe,
        share,
        registerLocalNotifications,
        redeemCode,
        energyTutorial,
        shopTutorial,
        diamondShop,
        wellcomeOffer,
        continueFromCheckpoint
    }

    public BoardAnim[] boards;

    public Board currentBoard = Board.loading;

    [HideInInspector]
    public bool blockBackButton = false;

    // boards to go back to, the last one is the previous board
    private List<Board> history = new List<Board>();

    /// <summary>
    /// A positive delay is waited out in real time, so the switch still happens while timeScale is
    /// 0. Switching to the current board only shows it again.
    /// </summary>
    public void SwitchBoard(Board board, float delay = 0f)
    {
        if (delay > 0f)
        {
            StartCoroutine(SwitchBoardAfter(board, delay));
            return;
        }

        if (board != currentBoard)
        {
            boards[(int)currentBoard].Hide();

            // Example: levelSelect, then shop, then settings leaves history as [levelSelect,
            // shop]. Going back to shop finds it at index 1 and cuts the list to [levelSelect].
            // The loading board is never recorded.
            int index = history.IndexOf(board);
            if (board == Board.levelSelect)
            {
                // the main menu is the root: nothing to go back to from it
                history.Clear();
            }
            else if (index >= 0)
            {
                history.RemoveRange(index, history.Count - index);
            }
            else if (currentBoard != Board.loading)
            {
                history.Add(currentBoard);
            }

            currentBoard = board;
        }

        boards[(int)board].Show();
    }

    IEnumerator SwitchBoardAfter(Board board, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        SwitchBoard(board);
    }

    public void BackBoard()
    {
        if (blockBackButton || history.Count == 0)
        {
            return;
        }

        SwitchBoard(history[history.Count - 1]);
    }
}
