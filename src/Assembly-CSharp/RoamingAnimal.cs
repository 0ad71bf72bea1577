/*
 * Makes a background animal switch at random between idling and wandering, and mirrors its sprite
 * so it faces the way it moves.
 */
using UnityEngine;

public class RoamingAnimal : MonoBehaviour
{
    public Animator animator;

    public ConstrainedWander constrainedWander;

    private Vector3 lastPosition;

    private bool isRight;

    private void Start()
    {
        // ChangeBehaviour runs immediately and then once per second. Each run has about even odds
        // of idling or moving.
        InvokeRepeating("ChangeBehaviour", 0f, 1f);
        lastPosition = base.transform.position;
        isRight = true;
    }

    private void Update()
    {
        // Facing follows the change in x since the previous frame. When x has not changed, the
        // facing stays as it was.
        if (base.transform.position.x - lastPosition.x > 0f)
        {
            SetRight();
        }
        else if (base.transform.position.x - lastPosition.x < 0f)
        {
            SetLeft();
        }
        lastPosition = base.transform.position;
    }

    private void SetRight()
    {
        // The isRight check means the x scale is negated only once per change of direction, not on
        // every frame of movement.
        if (!isRight)
        {
            isRight = true;
            base.transform.localScale = new Vector3((0f - base.transform.localScale.x), base.transform.localScale.y, base.transform.localScale.z);
        }
    }

    private void SetLeft()
    {
        if (isRight)
        {
            isRight = false;
            base.transform.localScale = new Vector3((0f - base.transform.localScale.x), base.transform.localScale.y, base.transform.localScale.z);
        }
    }

    private void ChangeBehaviour()
    {
        if (CRandom.I.FloatCosmetic() > 0.5f)
        {
            animator.Play("Idle");
            constrainedWander.StopAllCoroutines();
        }
        else
        {
            animator.Play("Move");
            constrainedWander.Start();
        }
    }
}
