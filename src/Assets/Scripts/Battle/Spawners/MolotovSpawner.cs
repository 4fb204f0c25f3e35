/*
 * Spawns the Molotov explosion effect at its position, then destroys itself.
 */
using UnityEngine;

public class MolotovSpawner : MonoBehaviour
{
    void Start()
    {
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.MolotovExplosion, transform.position);
        Destroy(gameObject);
    }
}
