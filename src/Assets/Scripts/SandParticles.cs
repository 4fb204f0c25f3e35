using UnityEngine;

// The sand blown over the battle in a sandstorm.
public class SandParticles : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem sand;

    public ParticleSystem Sand
    {
        get { return sand; }
    }
}
