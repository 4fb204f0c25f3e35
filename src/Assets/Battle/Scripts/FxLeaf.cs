/*
 * Moves a leaf leftward with a random start velocity and constant acceleration, applied once per
 * physics step, and destroys it once x drops below -432.
 */
using UnityEngine;

public class FxLeaf : MonoBehaviour
{
    private const int AnimationsCount = 2;

    [SerializeField] private Animator animator;

    private Vector3 velocity;
    private Vector3 accel;

    public void PlayAnimation()
    {
        // The int overload of Random.Range excludes its max, so this picks 1 or 2, giving "Leaf_1"
        // or "Leaf_2".
        animator.Play("Leaf_" + Random.Range(1, (AnimationsCount + 1)));
    }

    private void Awake()
    {
        velocity = new Vector3(Random.Range(-300f, -100f), Random.Range(-80f, 20f), 0);
        accel = new Vector3(Random.Range(-10f, -30f), Random.Range(-5f, 5f), 0);
    }

    private void FixedUpdate()
    {
        var timeDelta = Time.fixedDeltaTime;
        velocity += accel * timeDelta;
        transform.position += velocity * timeDelta;

        if (transform.position.x < -432)
        {
            Destroy(gameObject);
        }
    }
}
