/*
 * Creates a thin trigger wall under a given parent and pushes each unit that enters it, except
 * BillBehaviour units, by the configured range over the configured duration. Attach builds the
 * object and sets its fields before CreateCollider adds the trigger.
 */
using DG.Tweening;
using UnityEngine;

public class FxPushWall : MonoBehaviour
{
    private BoxCollider wallCollider;

    private float range;

    private float duration;

    public static FxPushWall Attach(Transform parent, float duration, float range)
    {
        GameObject go = new GameObject("PushWall");
        go.transform.SetParent(parent);
        // Only x and z come from these constants; the initializer replaces y with the camera's
        // orthographic size.
        go.transform.localPosition = new Vector3(766f, 0f, 46f)
        {
            y = GameController.Instance.MainCamera.orthographicSize
        };
        FxPushWall wallFx = go.AddComponent<FxPushWall>();
        wallFx.range = range;
        wallFx.duration = duration;
        wallFx.CreateCollider();
        return wallFx;
    }

    private void CreateCollider()
    {
        wallCollider = gameObject.AddComponent<BoxCollider>();
        wallCollider.isTrigger = true;
        // The height is twice the orthographic size, so the wall spans the camera's full vertical
        // view.
        wallCollider.size = new Vector3(0.1f, 0f, 92f)
        {
            y = GameController.Instance.MainCamera.orthographicSize * 2f
        };
    }

    private void OnTriggerEnter(Collider other)
    {
        CommonUnitBehaviour character = other.GetComponent<CommonUnitBehaviour>();
        if (character != null && !(character is BillBehaviour))
        {
            // Negating range pushes in the negative direction: a range of 3 becomes -3.
            GameController.Instance.PushManager.ApplyPushTo(character, 0f - range, 1, duration, Ease.InOutQuart);
        }
    }
}
