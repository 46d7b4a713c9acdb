/*
 * Places one generator for the left team at this marker's position, then removes the marker.
 */
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;

public class GeneratorSpawner : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("GeneratorInstance")]
    private GeneratorBehaviour generatorInstance;

    private void Start()
    {
        var generator = Instantiate(generatorInstance, transform.position, Quaternion.identity);
        generator.Init(UnitTeam.Left);
        Destroy(gameObject);
    }
}
