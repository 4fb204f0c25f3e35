using UnityEngine;

// The rain over the battle and its puddles; the puddles show through the mission's mask and hold the units' reflections.
public class FxRain : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem rain;
    [SerializeField]
    private SpriteRenderer puddles;
    [SerializeField]
    private Transform parentForReflections;

    public Sprite PuddleMask
    {
        get { return puddles.sprite; }
        set
        {
            puddles.sprite = value;
            puddles.gameObject.SetActive(value != null);
        }
    }

    public Transform ParentForReflections
    {
        get { return parentForReflections; }
    }

    private void Start()
    {
        rain.Play();
    }
}
