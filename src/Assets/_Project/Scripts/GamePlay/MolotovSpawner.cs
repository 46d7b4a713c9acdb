/*
 * Spawns a Molotov explosion effect at this marker's position, then removes the marker.
 */
using UnityEngine;
using Telrovex.Extension;

public class MolotovSpawner : MonoBehaviour
{
    private void Start()
    {
        GameController.Instance.AoeTemplates.Spawn(Aoe.Template.MolotovExplosion, transform.position);
        Destroy(gameObject);
    }
}
