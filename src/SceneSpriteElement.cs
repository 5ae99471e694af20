/*
 * Sprite effect that plays a one-shot animation when the game reaches a set step. Start pairs one
 * child SpriteRenderer with each trigger value, registers with SceneElementsEventsController and
 * draws the first frame. HandleOnStep starts the animation and unregisters. Update then eases a
 * progress factor toward 1, scaling the object by one curve and showing the child sprite whose
 * trigger the factor has passed. The object deactivates when its final scale drops below 0.01, or
 * when it leaves view after being unhandled.
 */
using UnityEngine;

[SelectionBase]
public class SceneSpriteElement : SceneElementBase
{
    public int sctivateOnStepNo = 0;

    public SpriteRenderer[] sprites;

    public bool useRandomSecondTrigger;
    public float[] spriteTriggers;

    public float speed;
    public AnimationCurve scaleCurve;
    public AnimationCurve alphaCurve;

    public bool move = false;
    public Vector3 moveVector;

    Transform trans;

    Vector3 scale1;

    float startAnimTime;
    float factor;

    int tmpIndex = -1;
    int currentSpriteIndex = -1;

    Color tmpColor;

    SpriteRenderer currentSprite;

    void Start()
    {
        trans = transform;

        scale1 = trans.localScale;

        // Replaces any serialized sprites: child i is paired with spriteTriggers[i], so the object
        // needs at least as many children as triggers, each with a SpriteRenderer.
        sprites = new SpriteRenderer[spriteTriggers.Length];

        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i] = trans.GetChild(i).GetComponent<SpriteRenderer>();
        }

        if (useRandomSecondTrigger)
        {
            // Randomises the second trigger between 0.2 and 0.66, which requires at least two
            // triggers.
            spriteTriggers[1] = Random.Range(0.2f, 0.66f);
        }

        currentSpriteIndex = -1;

        if (GameTimer.Instance == null)
        {
            Invoke("Handle", 1f);
        }
        else
        {
            Handle();
        }
        
        factor = 0;

        // Shows the frame for factor 0, meaning the sprite whose trigger is at most 0 if there is
        // one, before updates are disabled.
        UpdateParticle();

        this.enabled = false;
    }

    public override void DisableOnInvisible()
    {
        gameObject.SetActive(false);
    }

    static int debugCounter = 0;

    public override void Handle()
    {
        unhandled = false;
        SceneElementsEventsController.Instance.AddElement(this);
    }

    public override void Unhandle()
    {
        unhandled = true;
        disableAfterBecameInvisible = true;
    }

    public override void HandleOnStep(int stepNo)
    {
        if (unhandled)
        {
            return;
        }
        if (sctivateOnStepNo == stepNo)
        {
            StartAnim();
            Unhandle();
        }
    }

    void StartAnim()
    {
        factor = 0;
        startAnimTime = Time.time;
        this.enabled = true;
    }

    void Update()
    {
        if (factor < 1f)
        {
            // Eases toward 1.01 so the factor actually passes 1 and the animation ends; when move
            // is set, Update keeps running to translate the object.
            factor = Mathf.Lerp(factor, 1.01f, speed * Time.deltaTime);
            UpdateParticle();
        }
        else if (!move)
        {
            this.enabled = false;
        }

        if (move)
        {
            UpdateMove();
        }
    }

    void UpdateParticle()
    {
        UpdateScale();
        UpdateCurrentSprite();
    }

    void UpdateMove()
    {
        trans.Translate(moveVector * Time.deltaTime, Space.World);
    }

    void UpdateScale()
    {
        trans.localScale = scale1 * scaleCurve.Evaluate(factor);

        // A scale curve that ends near zero makes the element finish and deactivate.
        if (factor >= 1f)
        {
            if(trans.localScale.x < 0.01f)
            {
                Unhandle();
                gameObject.SetActive(false);
            }
        }
    }

    void UpdateCurrentSpriteAlpha()
    {
        tmpColor = currentSprite.color;
        tmpColor.a = alphaCurve.Evaluate(factor);

        currentSprite.color = tmpColor;

        if (factor >= 1f && tmpColor.a < 0.01f)
        {
            Unhandle();
            gameObject.SetActive(false);
        }
    }

    void UpdateCurrentSprite()
    {
        tmpIndex = -1;
        // Picks the highest-index trigger the factor has reached; for example, triggers {0, 0.3,
        // 0.7} with factor 0.5 pick sprite 1, and -1 hides every sprite. Renderers are switched
        // only when the index changes.
        for (int i = spriteTriggers.Length - 1; i >= 0; i--)
        {
            if (factor >= spriteTriggers[i])
            {
                tmpIndex = i;
                break;
            }
        }

        if (tmpIndex != currentSpriteIndex)
        {
            currentSpriteIndex = tmpIndex;
            for (int i = 0; i < sprites.Length; i++)
            {
                if (i == currentSpriteIndex)
                {
                    sprites[i].enabled = true;
                    currentSprite = sprites[i];
                }
                else
                {
                    sprites[i].enabled = false;
                }
            }
        }
    }

    void OnBecameInvisible()
    {
        if (disableAfterBecameInvisible)
        {
            gameObject.SetActive(false);
        }
    }
}
