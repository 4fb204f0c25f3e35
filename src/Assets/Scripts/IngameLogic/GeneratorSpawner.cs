/*
 * Spawns a left-team generator at this object's position with no rotation on Start, then destroys
 * the spawner object.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class GeneratorSpawner : MonoBehaviour
{
    [SerializeField, FormerlySerializedAs("GeneratorInstance")]
    private GeneratorBehaviour generatorInstance;

    private void Start()
    {
        GeneratorBehaviour generator = Instantiate(generatorInstance, transform.position, Quaternion.identity);

        generator.Init(UnitTeam.Left);
        Destroy(gameObject);
    }
}
