using UnityEngine;

// A crow flying across the screen to the left when the final wave comes.
public class Crow : MonoBehaviour
{
    private const float LifeTime = 8f;

    [SerializeField] private Animator animator;

    private Vector3 velocity;

    private void Start()
    {
        animator.Play(ClipData.CrowFly, 0, Random.Range(0f, 1f));
        velocity = new Vector3(-Random.Range(140f, 180f), Random.Range(-10f, 25f), 0f);
        Destroy(gameObject, LifeTime);
    }

    private void FixedUpdate()
    {
        transform.position += velocity * Time.fixedDeltaTime;
    }
}
