using UnityEngine;

// The level plate of a barricade (the corn farm's barricades).
public class FxBarricadeLevel : MonoBehaviour
{
    [SerializeField] private TextV2 levelText;

    public void Init(int level)
    {
        levelText.text = level.ToString();
    }
}
