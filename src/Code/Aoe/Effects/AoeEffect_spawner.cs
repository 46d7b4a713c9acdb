/*
 * Spawns creatures at random points in the area when it receives a Spawn event. All other event
 * types are ignored.
 */
using System;

public class AoeEffect_spawner : AoeEffectEvents
{
    protected override void OnEventRaised(AoeObject aoe, Aoe.Event eventType)
    {
        switch (eventType)
        {
            case Aoe.Event.Spawn:
                CreatureTemplate.CreatureType type;
                // The creature type and count come from the effect options. The necromancer setup
                // supplies one black skeleton.
                Options.TryGetOption(Aoe.EffectOption.Creature, out type, CreatureTemplate.CreatureType.None);
                int count;
                Options.TryGetOption(Aoe.EffectOption.Count, out count, 0);

                UnityEngine.Vector2 aoeHalfSize;
                aoe.Template.Options.TryGetOption<UnityEngine.Vector2>(Aoe.TemplateOption.HalfSize,
                    out aoeHalfSize, UnityEngine.Vector2.zero);

                for (int i = 0; i < count; i++)
                {
                    // Each spawn point is drawn uniformly over the area's rectangle. For example,
                    // a center of (0, 0) with half size (35, 25) gives x in [-35, 35] and z in
                    // [-25, 25].
                    float x = UnityEngine.Random.Range(aoe.ColliderLeft, aoe.ColliderRight);
                    float z = UnityEngine.Random.Range(aoe.ColliderFront, aoe.ColliderBack);

                    GameController.Instance.ZombieSpawner.SpawnUnitOnRoad(type, x, z);
                }

                break;
        }
    }
}
