/*
 * Drives a lottery machine through legacy Animation components: rolling the machine, dropping a
 * gold or non-gold ball, shaking and opening it, and sliding tickets in or back out. Callers
 * sequence the public methods; each only starts or rewinds clips and never waits for one to
 * finish. Reset steps rewind a clip by enabling its state at time zero, sampling once, then
 * disabling it, so that pose is applied without the clip playing on.
 */
using UnityEngine;

public class LotteryMachine : MonoBehaviour
{
    [SerializeField]
    Animation silverTicketAnim;
    [SerializeField]
    Animation goldTicketAnim;
    [SerializeField]
    Animation machineAnim;

    [SerializeField]
    Animation ballAnim;

    [SerializeField]
    GameObject[] ballHalves;

    public void PlayAnimRoll()
    {
        machineAnim.Play("roll");
    }

    public void PlayGetBallAnim(bool isGold)
    {
        //swith ball type
        ballHalves[0].SetActive(!isGold);
        ballHalves[1].SetActive(!isGold);

        // Indices 2 and 3 are the gold halves and 0 and 1 the other pair, so ballHalves needs at
        // least four entries.
        ballHalves[2].SetActive(isGold);
        ballHalves[3].SetActive(isGold);

        ballAnim.Play("get_ball");
    }

    public void PlayShakeBallAnim()
    {
        ballAnim.Play("ball_shake");
    }

    public void HideMachineAnim()
    {
        machineAnim.Stop("roll");
        machineAnim.Play("hide");
    }

    public void PlayOpenBallAnim()
    {
        ballAnim.Stop("ball_shake");
        // Sampling the shake clip at time zero snaps the ball back to its unshaken pose before the
        // open clip starts.
        var shakeState = ballAnim["ball_shake"];
        shakeState.time = 0;
        shakeState.weight = 1;
        shakeState.enabled = true;
        ballAnim.Sample();
        shakeState.enabled = false;

        ballAnim.Play("open_ball");
    }

    public void PlayGoldTicketAnim()
    {
        goldTicketAnim.Play("ticket_in");
    }

    public void PlaySilverTicketAnim()
    {
        silverTicketAnim.Play("ticket_in");
    }

    public void HideGoldenTicketAnim()
    {
        var move_state = goldTicketAnim["ticket_move"];
        // A negative speed with time set to the clip length plays the move clip backwards from its
        // end at 70% speed, sliding the ticket back out.
        move_state.speed = -0.7f;
        move_state.time = move_state.length;
        move_state.weight = 1;
        goldTicketAnim.Play("ticket_move");
    }

    public void HideSilverTicketAnim()
    {
        var move_state = silverTicketAnim["ticket_move"];
        move_state.speed = -0.7f;
        move_state.time = move_state.length;
        move_state.weight = 1;
        silverTicketAnim.Play("ticket_move");
    }

    public void ResetTickets()
    {
        // Reactivates tickets that DisableTickets may have hidden before rewinding them to their
        // first frame.
        goldTicketAnim.gameObject.SetActive(true);
        silverTicketAnim.gameObject.SetActive(true);

        var goldIn = goldTicketAnim["ticket_in"];
        goldIn.time = 0;
        goldIn.enabled = true;
        goldIn.weight = 1;
        goldTicketAnim.Sample();
        goldIn.enabled = false;

        var silverIn = silverTicketAnim["ticket_in"];
        silverIn.time = 0;
        silverIn.enabled = true;
        silverIn.weight = 1;
        silverTicketAnim.Sample();
        silverIn.enabled = false;
    }

    public void DisableTickets()
    {
        silverTicketAnim.gameObject.SetActive(false);
        goldTicketAnim.gameObject.SetActive(false);
    }

    public void ResetMachine()
    {
        var rollState = machineAnim["roll"];
        rollState.time = 0;
        rollState.enabled = true;
        rollState.weight = 1;
        machineAnim.Sample();
        rollState.enabled = false;

        // Hides every ball half so neither ball type shows until PlayGetBallAnim picks one.
        for (int i = 0; i < ballHalves.Length; i++)
        {
            ballHalves[i].SetActive(false);
        }
    }

    void Start()
    {
        ResetTickets();
    }
}
