using UnityEngine;

// The nitrogen dropped on the road: it bursts into the freezing area where it lands.
public class NitrogenSpawner : MonoBehaviour
{
    void Start()
    {
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.Freeze, transform.position);
        Destroy(gameObject);
    }
}
