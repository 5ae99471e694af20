/*
 * Drives a two-option toggle between classic and extreme by animating two filled backgrounds and
 * two labels. Switch flips the state, starts SwitchAnim and reports the new state through
 * OnSwitch. While the paddle image is enabled the toggle counts as locked: Switch then plays
 * PaddleAnim, a partial fill that springs back, and raises OnSwitchWhenLocked without changing
 * state. Unlock disables the paddle so real switching can happen, and SwitchImmediately sets the
 * final look with no animation or callbacks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ExtremeModeSwitch : MonoBehaviour {

	public Image bgClassic, bgExtreme;
	public Text txtClassic, txtExtreme;
	public Image paddle;

	public enum State {
		classic,
		extreme,
	}

	private Vector3 scale0;

	public System.Action<State> OnSwitch;
	public System.Action OnSwitchWhenLocked;

	private Color txtOn = Color.black;
	/// <summary>
	/// Mid grey for the inactive label while the toggle is locked; Unlock replaces it with white.
	/// </summary>
	private Color txtOff = Color.Lerp(Color.black, Color.white, 0.5f);

	public State state;
	private bool switching;

	/// <summary>
	/// The object starts hidden, and the paddle's scale is captured here as the rest size that
	/// PaddleAnim returns to.
	/// </summary>
	private void Awake() {
		gameObject.SetActive(false);
		scale0 = paddle.transform.localScale;
		if(state == State.classic) {
			txtExtreme.color = txtOff;
		}
	}

	/// <summary>
	/// Deactivating the object stops SwitchAnim before it can clear the flag, so the flag is
	/// cleared here, or Switch would ignore every later press.
	/// </summary>
	private void OnDisable() {
		switching = false;
	}

	public void SwitchImmediately() {

		switch(state) {
		case State.classic:
			state = State.extreme;
			bgExtreme.fillAmount = 1f;
			bgClassic.fillAmount = 0f;
			txtClassic.color = txtOff;
			txtExtreme.color = txtOn;
			break;

		case State.extreme:
			state = State.classic;
			bgClassic.fillAmount = 1f;
			bgExtreme.fillAmount = 0f;
			txtClassic.color = txtOn;
			txtExtreme.color = txtOff;
			break;
		}
	}

	/// <summary>
	/// Presses are ignored while SwitchAnim runs, but each locked press restarts PaddleAnim.
	/// </summary>
	public void Switch() {

		if(switching) {
			return;
		}

		SoundManager.Instance.Play(SoundManager.Sound.buttonDown);

		if(paddle.enabled) {
			StopCoroutine("PaddleAnim");
			StartCoroutine("PaddleAnim");
			if(OnSwitchWhenLocked != null) {
				OnSwitchWhenLocked();
			}
			return;
		}

		SoundManager.Instance.Play(SoundManager.Sound.switchShopState);

		switch(state) {
		case State.classic:
			state = State.extreme;
			break;

		case State.extreme:
			state = State.classic;
			break;
		}

		StopCoroutine("SwitchAnim");
		StartCoroutine("SwitchAnim");
		if(OnSwitch != null) {
			OnSwitch(state);
		}
	}

	/// <summary>
	/// With speed 4 and unscaled time, factor climbs about 0.067 per frame at 60 fps and passes 1
	/// after roughly 15 frames, a quarter second, even when the time scale is zero. state already
	/// holds the new value, so the branch fills toward it.
	/// </summary>
	private IEnumerator SwitchAnim() {

		switching = true;

		float factor = 0f;
		float speed = 4f;

		do {
			factor += Time.unscaledDeltaTime * speed;

			switch(state) {
			case State.classic:
				bgClassic.fillAmount = factor;
				bgExtreme.fillAmount = 1f - factor;
				txtExtreme.color = Color.Lerp(txtOn, txtOff, factor);
				txtClassic.color = Color.Lerp(txtOff, txtOn, factor);
				break;
			case State.extreme:
				bgExtreme.fillAmount = factor;
				bgClassic.fillAmount = 1f - factor;
				txtClassic.color = Color.Lerp(txtOn, txtOff, factor);
				txtExtreme.color = Color.Lerp(txtOff, txtOn, factor);
				break;
			}

			yield return null;
			
		} while(factor < 1f);

		switching = false;
	}

	public void Unlock() {
		paddle.enabled = false;
		txtOff = Color.white;
		if(state == State.classic) {
			txtExtreme.color = txtOff;
		}
	}

	/// <summary>
	/// Fills extreme and grows the paddle to 1.5 times its size until factor reaches 0.5, drains
	/// the fill back to zero, then shrinks the paddle back over another half step; the final lines
	/// snap everything to the classic look.
	/// </summary>
	private IEnumerator PaddleAnim() {

		Transform trans = paddle.transform;
		Vector3 scale1 = scale0 * 1.5f;
		float factor = 0f;
		float speed = 4f;

		do {
			factor += Time.unscaledDeltaTime * (speed);

			bgExtreme.fillAmount = factor;
			bgClassic.fillAmount = 1f - factor;
			txtClassic.color = Color.Lerp(txtOn, txtOff, factor);
			txtExtreme.color = Color.Lerp(txtOff, txtOn, factor);
			trans.localScale = Vector3.Lerp(scale0, scale1, factor * 2f);

			yield return null;

		} while(factor < 0.5f);

		do {
			factor -= Time.unscaledDeltaTime * (speed);

			bgExtreme.fillAmount = factor;
			bgClassic.fillAmount = 1f - factor;
			txtClassic.color = Color.Lerp(txtOn, txtOff, factor);
			txtExtreme.color = Color.Lerp(txtOff, txtOn, factor);

			yield return null;

		} while(factor > 0f);

		do {
			factor += Time.unscaledDeltaTime * (speed);

			trans.localScale = Vector3.Lerp(scale1, scale0, factor * 2f);

			yield return null;

		} while(factor < 0.5f);

		trans.localScale = scale0;
		bgExtreme.fillAmount = 0f;
		bgClassic.fillAmount = 1f;
		txtClassic.color = txtOn;
		txtExtreme.color = txtOff;
	}
}
