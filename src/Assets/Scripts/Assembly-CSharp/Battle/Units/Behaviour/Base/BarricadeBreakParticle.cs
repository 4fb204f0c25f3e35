/*
 * Flies one barricade fragment in FixedUpdate under its own gravity, starting from the random
 * launch that Init sets, until it falls back to the ground height for its depth. It then stops,
 * fades after a half-second wait and is destroyed.
 */
using DG.Tweening;
using UnityEngine;

// A piece of a broken barricade: flies up spinning, falls to the road and fades.
public class BarricadeBreakParticle : MonoBehaviour
{
    private const float Gravity = 600f;
    private const float GroundOffsetY = -3f;
    private const float FadeDelay = 0.5f;
    private const float FadeTime = 0.5f;

    [SerializeField] private SpriteRenderer sprite;

    private Vector3 velocity;
    private float rotationSpeed;
    private float groundY;
    private bool landed;

    public void Init(Vector3 position, Transform container)
    {
        transform.SetParent(container, true);
        transform.position = position;

        int side = Random.Range(0, 2) == 0 ? 1 : -1;
        velocity = new Vector3(Random.Range(40f, 120f) * side, Random.Range(150f, 250f), 0f);
        rotationSpeed = Random.Range(360f, 720f) * -side;
        groundY = GroundOffsetY + ApplySpriteOffsetY.Get(position.z);
    }

    private void FixedUpdate()
    {
        if (landed)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;
        velocity.y -= Gravity * dt;
        transform.position += velocity * dt;
        transform.Rotate(0f, 0f, rotationSpeed * dt);

        // Landing counts only while falling, so a start below groundY doesn't end the flight. With
        // vy 200 and gravity 600, the piece peaks about 33 units up after a third of a second.
        if (velocity.y < 0f && transform.position.y <= groundY)
        {
            landed = true;
            DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 0f, FadeTime)
                .SetDelay(FadeDelay)
                .OnComplete(() => Destroy(gameObject));
        }
    }
}
