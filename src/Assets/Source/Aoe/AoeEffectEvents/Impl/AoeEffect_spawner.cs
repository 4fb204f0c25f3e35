/*
 * On a Spawn event, spawns Count units of the Creature option at random points inside the area's
 * bounds; every other event is ignored.
 */
using Constants;
using UnityEngine;

public class AoeEffect_spawner : AoeEffectEvents
{
    public AoeEffect_spawner()
    {
    }

    protected override void OnEventRaised(AoeObject aoe, Aoe.Event eventType)
    {
        if (eventType != Aoe.Event.Spawn)
            return;

        Options.TryGetOption(Aoe.EffectOption.Creature, out CreatureTemplate.CreatureType creature, defaultValue: CreatureTemplate.CreatureType.None);
        // With no Count option the loop runs zero times, so nothing spawns.
        Options.TryGetOption(Aoe.EffectOption.Count, out int count, 0);
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.HalfSize, out Vector2 halfSize, defaultValue: Vector2.zero);
        for (int i = 0; i < count; i++)
        {
            // Each unit gets its own x and z, drawn from the float range between the area's Left
            // and Right and between its Front and Back edges.
            var x = UnityEngine.Random.Range(aoe.Left, aoe.Right);
            var z = UnityEngine.Random.Range(aoe.Front, aoe.Back);
            GameController.Instance.ZombieSpawner.SpawnUnitOnRoad(creature, x, z);
        }
    }
}
