using UnityEngine;

// The wheels of a car: their animation turns at the speed the car drives.
public class CarPartWheels : CarPartBase
{
    [SerializeField] private Animator animator;

    public void SetAnimationSpeed(float speed)
    {
        animator.speed = speed;
    }
}
