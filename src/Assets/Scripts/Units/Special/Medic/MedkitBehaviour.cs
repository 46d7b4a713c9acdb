/*
 * Enables a drop animation and waits for its animation event. The event spawns a heal explosion as
 * a child and destroys the animation object. The whole medkit is destroyed when the explosion
 * reports completion.
 */
using UnityEngine;

public class MedkitBehaviour : MonoBehaviour
{
    [SerializeField]
    private Animator startAnimation;

    [SerializeField]
    private HealExplosion explosion;

    [SerializeField]
    private ApplySpriteOffsetY spriteContainer;

    private void Awake()
    {
        startAnimation.GetComponent<AnimationEventHandler>().AnimationEvent += OnMedkitDropped;
        startAnimation.enabled = true;
    }

    private void OnMedkitDropped()
    {
        // Unsubscribes before the animation object is destroyed below.
        startAnimation.GetComponent<AnimationEventHandler>().AnimationEvent -= OnMedkitDropped;
        var exp = Instantiate(explosion);
        // worldPositionStays is false, so the explosion keeps its prefab-local placement under the
        // medkit.
        exp.transform.SetParent(transform, false);
        Destroy(startAnimation.gameObject);
        exp.gameObject.SetActive(true);
        exp.Explode(OnExploded);
    }

    private void OnExploded()
    {
        Destroy(gameObject);
    }
}
