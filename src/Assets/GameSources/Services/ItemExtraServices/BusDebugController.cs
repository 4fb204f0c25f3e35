/*
 * Drives a bus presenter's skin effects, wheel animation speed and door animation from keypad
 * keys. It does nothing until Init provides a presenter.
 */
using UnityEngine;

public class BusDebugController : MonoBehaviour
{
    const float WheelsAcceleration = 2.0f;

    BusPresenter busPresenter;
    /// <summary>
    /// Keeps its value between frames, so keypad 4 and 6 speed the wheels up or slow them down over
    /// time, and keypad 5 resets it to zero.
    /// </summary>
    float wheelsSpeed;

    public void Init(BusPresenter busPresenter)
    {
        this.busPresenter = busPresenter;
    }

    private void Update()
    {
        if (busPresenter == null)
        {
            return;
        }
        // Only the first matching key in this else-if chain is handled each frame.
        if (Input.GetKeyDown(KeyCode.Keypad1))
        {
            busPresenter.Skin.LayerEffects.StartRolling(-1);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad0))
        {
            busPresenter.Skin.LayerEffects.StopRolling();
        }
        else if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            busPresenter.Skin.LayerEffects.Jump();
        }
        else if (Input.GetKey(KeyCode.Keypad4))
        {
            // Holding the key changes the speed by 2 per second, so holding it for 0.5 s from 0
            // gives -1.
            wheelsSpeed -= WheelsAcceleration * Time.deltaTime;
            busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
        }
        else if (Input.GetKey(KeyCode.Keypad6))
        {
            wheelsSpeed += WheelsAcceleration * Time.deltaTime;
            busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad5))
        {
            wheelsSpeed = 0;
            busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            busPresenter.Skin.DoorAnimation.Restart();
        }
    }
}
