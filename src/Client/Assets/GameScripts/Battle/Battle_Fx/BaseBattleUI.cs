using UnityEngine;

// A piece of UI shown over the battle (damage texts...): hidden when the battle ends, destroyed then if it asks to be.
public class BaseBattleUI : MonoBehaviour
{
    private GameController gameController;

    protected bool DestroyOnHide { get; set; }

    protected bool IsHiding { get; private set; }

    protected virtual void Awake()
    {
        gameController = GameController.Instance;
        if (gameController != null)
        {
            gameController.BattleEnded += Hide;
        }
    }

    protected virtual void OnDestroy()
    {
        if (gameController != null)
        {
            gameController.BattleEnded -= Hide;
        }
    }

    public void Hide()
    {
        if (IsHiding)
        {
            return;
        }

        IsHiding = true;
        OnHiding();
        if (DestroyOnHide)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    protected virtual void OnHiding()
    {
    }
}
