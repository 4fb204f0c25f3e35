using UnityEngine;

// A piece of a blown-up boomer: flies off to one side, lies on the road at its owner's depth and fades.
public class FxBoomerPart : FadingBattleFx
{
    public void SetDirection(float dirX)
    {
        transform.localScale = new Vector3(dirX, 1f, 1f);
    }

    public void SetParentZ(float z)
    {
        Vector3 position = transform.position;
        position.z = z - 0.01f;
        transform.position = position;
    }
}
