/*
 * Obstacle brick that ends the game with a falling game over when its trigger is entered; Hide
 * disarms it by disabling the collider while the object stays visible, and Init must run first to
 * cache that collider.
 */
using UnityEngine;

public class BrickToJumpOver : MonoBehaviour
{
    private Collider col;

    public bool isActive;

    public void SetInactive()
    {
        gameObject.SetActive(false);
    }

    public void SetActive(Vector3 pos, Vector3 brickCenter)
    {
        isActive = true;
        gameObject.SetActive(true);
    }

    public void Init()
    {
        col = GetComponent<Collider>();
        col.enabled = true;
        isActive = true;
    }

    public void Hide()
    {
        isActive = false;
        col.enabled = false;
    }

    private void OnTriggerEnter(Collider c)
    {
        col.enabled = false;
        GameManager.Instance.GameOver(GameManager.GameOverType.jumpFalling);
    }
}
