/*
 * Base for AOE effects that react to an AoeObject's lifecycle. Options are bound once through
 * AoeEffectInit, then AoeSubscribe wires six AoeObject events to virtual handlers, all empty here,
 * that subclasses override. When the AoeObject raises Unsubscribe, the private handler detaches
 * the same six handlers from that object.
 */
using System;

public abstract class AoeEffectEvents : IAoeEffectInitializer, IAoeEffectSubscriber
{
    protected AoeEffectEvents()
    {
    }

    protected AoeOptions<Aoe.EffectOption> Options { get; private set; }
    
    public void AoeEffectInit(AoeOptions<Aoe.EffectOption> options)
    {
        // Options can be set only once; a second call throws, even when it passes the same
        // options.
        if (Options != null)
        {
            throw new Exception("Initing aoeEffectEventsSubscriber but Options already != null");
        }
        Options = options;
    }
    
    public void AoeSubscribe(AoeObject aoe)
    {
        // Each AoeSubscribe adds the handlers again, so subscribing twice to one object makes
        // every handler run twice per event.
        aoe.InitComplete += OnInit;
        aoe.Destroing += OnDestoy;
        aoe.Unsubscribe += OnUnsubscribe;
        aoe.TargetAppeared += OnTargetAppeared;
        aoe.TargetsUpdated += OnTargetsUpdated;
        aoe.EventRaised += OnEventRaised;
    }

    protected virtual void OnEventRaised(AoeObject aoe, Aoe.Event eventType)
    {
    }

    protected virtual void OnTargetsUpdated(AoeObject aoe, bool firstTime)
    {
    }

    protected virtual void OnTargetAppeared(AoeObject aoe, ICommonBehaviour unit, bool firstTime)
    {
    }

    protected virtual void OnInit(AoeObject aoe)
    {
    }
    
    protected virtual void OnDestoy(AoeObject aoe)
    {
    }

    private void OnUnsubscribe(AoeObject aoe)
    {
        // Removes exactly the six handlers added in AoeSubscribe, including this one, so the
        // object holds no further reference to this instance.
        aoe.InitComplete -= OnInit;
        aoe.Destroing -= OnDestoy;
        aoe.Unsubscribe -= OnUnsubscribe;
        aoe.TargetAppeared -= OnTargetAppeared;
        aoe.TargetsUpdated -= OnTargetsUpdated;
        aoe.EventRaised -= OnEventRaised;
    }
}
