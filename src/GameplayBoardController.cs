/*
 * Switches the in-game HUD between a waiting-for-input state and a gameplay state. Show without
 * arguments picks the state from GameManager.IsPlaying. Each state shows its own GuiRectAnim
 * group, hides the other group, and sets the hand hint and the start button to match. Hide hides
 * all of them.
 */
using UnityEngine;

public class GameplayBoardController : MonoBehaviour {
	
	private static GameplayBoardController instance = null;
	public static GameplayBoardController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(GameplayBoardController)) as GameplayBoardController;
				if(instance == null)
				{
					return null;
				}
            }
            return instance;
        }
    }
	
	public enum State {
		waitForInput,
		gameplay,
	}
	
	public GuiRectAnim[] waitForInputAnims;
	public GuiRectAnim[] gameplayAnims;
	
	public GameObject startGameplayButtonObject;
	
	public HandAnim handAnim;
	
	private void Start() {
		// The start button appears only when Show switches to waitForInput.
		startGameplayButtonObject.SetActive(false);
	}
	
	public void Show() {
		if(GameManager.Instance.IsPlaying) {
			Show(State.gameplay);
		}else{
			Show(State.waitForInput);
		}
	}
	
	/// <summary>
	/// Both cases set every element explicitly, so calling Show twice with the same state leaves
	/// the same result.
	/// </summary>
	public void Show(State state) {
		
		switch (state)
		{
		case State.waitForInput:
			for(int i = 0; i < gameplayAnims.Length; i++) {
				gameplayAnims[i].Hide();
			}
			for(int i = 0; i < waitForInputAnims.Length; i++) {
				waitForInputAnims[i].Show();
			}
			handAnim.Show();
			
			startGameplayButtonObject.SetActive(true);
			break;
			
		case State.gameplay:

			for(int i = 0; i < gameplayAnims.Length; i++) {
				gameplayAnims[i].Show();
			}
			for(int i = 0; i < waitForInputAnims.Length; i++) {
				waitForInputAnims[i].Hide();
			}
			handAnim.Hide();
			
			startGameplayButtonObject.SetActive(false);
			break;
		}
		
	}
	
	/// <summary>
	/// Unlike either state, this hides both groups, the hand hint and the start button together.
	/// </summary>
	public void Hide() {
		for(int i = 0; i < gameplayAnims.Length; i++) {
			gameplayAnims[i].Hide();
		}
		for(int i = 0; i < waitForInputAnims.Length; i++) {
			waitForInputAnims[i].Hide();
		}
		handAnim.Hide();
		
		startGameplayButtonObject.SetActive(false);
	}
}
