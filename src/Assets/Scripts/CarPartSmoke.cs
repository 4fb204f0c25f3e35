/*
 * Attaches one black-smoke effect to a car part, taking its prefab from whichever controller
 * exists, then reuses that instance.
 */
using UnityEngine;


public class CarPartSmoke : MonoBehaviour
{
    [SerializeField]
    private Vector3 offset;

    private FxBlackSmoke smoke;

    public void StartSmoke(FxBlackSmoke.SmokeSettings settings)
    {
        // An earlier call already spawned the smoke, so it is set up again rather than duplicated.
        if (smoke != null)
        {
            smoke.Setup(settings);
            smoke.IsPlaying = true;
            return;
        }

        FxBlackSmoke prefab = null;
        if (GameController.Instance != null)
        {
            prefab = GameController.Instance.BattleEffects.FxBlackSmoke;
        }
        else if (MapController.Instance != null)
        {
            prefab = MapController.Instance.FxBlackSmokePrefab;
        }
        else
        {
            Debug.LogError("Failed to start smoke: not found any controller with smoke prefab");
            return;
        }

        // Passing false keeps the offset in the part's local space.
        smoke = Instantiate(prefab, transform, false);
        smoke.transform.localPosition = offset;
        smoke.Setup(settings);
    }

    public void StopSmoke()
    {
        if (smoke != null)
        {
            smoke.IsPlaying = false;
        }
    }
}
