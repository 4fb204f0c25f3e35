/*
 * Holds a high-FPS request on FpsManager while the scroll velocity a subclass reports exceeds one
 * unit a second, and releases it when scrolling slows or the component is disabled. The request's
 * key includes the instance ID, so each instance holds its own request.
 */
using UnityEngine;

// Keeps the frame rate high while its scroll view moves.
public abstract class ScrollWatchDogAbstract : MonoBehaviour
{
    private const float MovingVelocity = 1f;

    private bool highFps;

    protected virtual void Awake()
    {
    }

    protected abstract Vector2 GetScrollVelocity();

    private void Update()
    {
        var moving = GetScrollVelocity().sqrMagnitude > MovingVelocity * MovingVelocity;
        if (moving != highFps)
            SetHighFps(moving);
    }

    private void OnDisable()
    {
        if (highFps)
            SetHighFps(false);
    }

    private void SetHighFps(bool value)
    {
        highFps = value;
        if (value)
            FpsManager.Instance.PushHighFps(GetType().Name + GetInstanceID());
        else
            FpsManager.Instance.PopFps(GetType().Name + GetInstanceID());
    }
}
