using UnityEngine;

// Puts its effect among the marks that stay on the road once it is enabled (when the effect's animation settles).
public class ApplyParentByCategory : MonoBehaviour
{
    private void OnEnable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.StackedEffects.Push(gameObject);
        }
    }
}
