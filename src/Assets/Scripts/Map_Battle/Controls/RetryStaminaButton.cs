/*
 * Restarts the battle for a stamina price. Init stores the cost, shows it with a localized label
 * and wires the click handler. Clicks are ignored once an exit is under way; otherwise the game
 * controller is asked to exit and retry, and the stamina is taken in its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class RetryStaminaButton : MonoBehaviour
{
    #region Inspector variables
    [SerializeField] private Button buttonRetry;
    [SerializeField] private TextV2 textFuelCount;
    [SerializeField] private GreenGlow buttonRetryGlow;
    [SerializeField] private TextV2 textButtonRetry;
    #endregion

    private int costStamina;


    public void Init(int costStamina)
    {
        this.costStamina = costStamina;

        this.textFuelCount.text = costStamina.ToString();
        textButtonRetry.text = LocalizationManager.Instance.Get("gui.menu.defeat.retrySmallText");

        buttonRetry.onClick.AddListener(OnButtonRetryClicked);
    }


    public void SetActive(bool isOn)
    {
        // Toggles the parent object, so the whole container appears or disappears, together with
        // the glow.
        this.transform.parent.gameObject.SetActive(isOn);
        this.buttonRetryGlow.gameObject.SetActive(isOn);
    }


    private void OnButtonRetryClicked()
    {
        if (GameController.Instance.ExitProcessStarted)
        {
            return;
        }

        var cashStamina = StaminaManager.Instance.Stamina;
        if (cashStamina < this.costStamina)
        {
            throw new Exception("Clicked 'Retry', but haven't stamina to restart. Have: " + cashStamina + "; Need: "+this.costStamina);
        }

        // Stamina is only deducted inside the exit callback, not at click time.
        GameController.Instance.ExitFromBattle(true, true, () => StaminaManager.Instance.Remove(this.costStamina));
    }
}
