/*
 * Runs a countdown before leaving pause: it hides the pause board, counts 3, 2, 1, shows the final
 * message, then unpauses the game.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PauseBoardController : MonoBehaviour 
{
	public GuiRectAnim myTxtAnim;
	public Text myTxt0;
	public Text myTxt1;

    private int countFrom = 3;
    private float intervalTme = 1f;

    private string countdownMessageKey = "GetReady";
    private string finalMessageKey = "Go";

    [HideInInspector]
    public bool countdownIsRunning;

	public void StartCountdown()
	{
		StopCoroutine ("CountDown");
		StartCoroutine ("CountDown");
	}

	IEnumerator CountDown()
	{
        countdownIsRunning = true;
        BoardManager.Instance.boards[(int)BoardManager.Board.pause].HideWithoutDimmers();

		myTxtAnim.Show();
		myTxt0.text = Translator.GetValidatedString(countdownMessageKey);
		myTxt1.text = countFrom.ToString();
		for(int i = countFrom; i > 0; i--)
		{
			// Realtime waits keep counting even when timeScale is zero; three one-second waits put
			// the final message at about three seconds, right before the text hides and the pause
			// ends.
			yield return new WaitForSecondsRealtime(intervalTme);

			if(i == 1)
			{
				myTxt0.text = string.Empty;
				myTxt1.text = Translator.GetValidatedString(finalMessageKey);
			}
			else
			{
				myTxt0.text = Translator.GetValidatedString(countdownMessageKey);
				myTxt1.text = (i - 1).ToString();
			}
		}

        
        myTxtAnim.Hide();

        GameManager.Instance.SetPause(false);
		
        countdownIsRunning = false;
    }
}
