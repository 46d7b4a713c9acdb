/*
 * Effect holder that spawns a fresh copy of a prefab under every AoeObject it is subscribed to,
 * then forwards initialization and subscription to each IAoeEffectSubscriber component in that
 * copy. The options bound through AoeEffectInit are passed down to the components that also
 * implement IAoeEffectInitializer, so AoeEffectInit has to run before AoeSubscribe.
 */
using System;
using UnityEngine;

public class AoeEffectPrefab : IAoeEffectInitializer, IAoeEffectSubscriber
{
    public AoeEffectPrefab(GameObject prefab)
    {
        Prefab = prefab;
    }
    
    private GameObject Prefab { get; set; }
    protected AoeOptions<Aoe.EffectOption> Options { get; private set; }
    
    public void AoeEffectInit(AoeOptions<Aoe.EffectOption> options)
    {
        if (Options != null)
        {
            throw new Exception("Initing aoeEffectPrefabSubscriber but Options already != null");
        }
        Options = options;
    }
    
    public void AoeSubscribe(AoeObject obj)
    {
        var go = UnityEngine.Object.Instantiate(Prefab);
        // Passing false keeps the prefab's local transform, so the copy is placed relative to the
        // AoeObject.
        go.transform.SetParent(obj.transform, false);
        var subscribers = go.GetComponentsInChildren<IAoeEffectSubscriber>();
        foreach (var subscriber in subscribers)
        {
            var initializer = subscriber as IAoeEffectInitializer;
            if (initializer != null)
            {
                initializer.AoeEffectInit(Options);
            }
            subscriber.AoeSubscribe(obj);   
        }
    }
}
