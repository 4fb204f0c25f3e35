/*
 * Plays the final cutscene as a coroutine. It shows the HUD stripes, waits two seconds, then wakes
 * and summons the left team's bus driver. It returns only once the driver's completion event has
 * set a flag, which it checks on each fixed update.
 */
using System.Collections;
using UnityEngine;

public class FinalCutScene : MonoBehaviour
{
    private bool driverActionsCompleted;

    public IEnumerator CoStartScene()
    {
        GameController.Instance.CanvasHudBattle.Stripes.Show(true);
        var stripesCanvas = GameController.Instance.CanvasHudBattle.Stripes.GetComponent<Canvas>();

        if (stripesCanvas != null)
        {
            stripesCanvas.sortingOrder = -1;
        }

        yield return new WaitForSeconds(2f);

        var driver = ((HumanSpawner)GameController.Instance.LeftTeam.Spawner).CarController.DriverMoveFromBus;
        driver.gameObject.SetActive(true);
        driver.InitDistToMove(false);
        driver.ChangeState(DriverState.FinalCutScene);
        // Subscribed before SummonDriver, so a completion raised during that call still sets the
        // flag.
        driver.DriverActionsCompleted += OnDriverActionsCompleted;
        driver.SummonDriver();

        while (!driverActionsCompleted)
        {
            yield return WaitFor.FixedUpdate;
        }
    }

    private void OnDriverActionsCompleted()
    {
        driverActionsCompleted = true;
    }
}
