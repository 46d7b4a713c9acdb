/*
 * An area of effect placed in the world. Init binds it to a template, listens for unit deaths, may
 * start a coroutine that polls all units for overlap with its ground rectangle, and schedules its
 * own destruction from the template's lifetime. Listeners learn what happens through its events:
 * TargetsUpdated after each poll, TargetAppeared for each unit newly inside, EventRaised for
 * events passed in from outside, and Destroing then Unsubscribe on teardown. Init must run exactly
 * once before TargetsInArea or the collider edges are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AoeObject : MonoBehaviour
{
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action<AoeObject> InitComplete = a => { };
    public event Action<AoeObject> Destroing = a => { };
    public event Action<AoeObject> Unsubscribe = a => { };
    public event Action<AoeObject, ICommonBehaviour, bool> TargetAppeared = (a, b, c) => { };
    public event Action<AoeObject, bool> TargetsUpdated = (a, b) => { };

    public event Action<AoeObject, Aoe.Event> EventRaised = (a, b) => { };

    public AoeTemplate Template { get; private set; }
    public bool TargetsUpdaterStartDelayed { get; set; }
    /// <summary>
    /// Holds the units overlapping the area as of the latest poll. Each poll assigns a new list
    /// rather than changing the old one.
    /// </summary>
    public List<ICommonBehaviour> TargetsInArea { get; private set; }
    /// <summary>
    /// Holds units that have entered the area before, minus units that have since died. It lets
    /// TargetAppeared report whether an entry is the unit's first.
    /// </summary>
    private List<ICommonBehaviour> Visitors { get; set; }
    private bool WasTargetsUpdated { get; set; }

    public Vector3 XYZ
    {
        get
        {
            return transform.position;
        }
        set
        {
            transform.position = value;
        }
    }

    /// <summary>
    /// The four edges form an axis-aligned rectangle on the x/z plane, using HalfSize.y as the z
    /// half-extent. For example, a center at x=100 with HalfSize (25, 17) gives Left 75 and Right
    /// 125.
    /// </summary>
    public float ColliderLeft { get { return XYZ.x - HalfSize.x; } }
    public float ColliderRight { get { return XYZ.x + HalfSize.x; } }
    public float ColliderFront { get { return XYZ.z - HalfSize.y; } }
    public float ColliderBack { get { return XYZ.z + HalfSize.y; } }

    private Vector2 LoadedHalfSize { get; set; }
    private bool WasHalfSizeLoaded { get; set; }
    public Vector2 HalfSize
    {
        get
        {
            if (!WasHalfSizeLoaded)
            {
                Vector2 result;
                // Reads the template's HalfSize option, with zero as the fallback.
                Template.Options.TryGetOption(Aoe.TemplateOption.HalfSize, out result, Vector2.zero);
                LoadedHalfSize = result;
            }

            return LoadedHalfSize;
        }
    }

    private void OnDestroy()
    {
        // The controller may already be gone when this object is destroyed, so the unsubscription
        // is guarded by a null check.
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnitDied -= OnUnitDied;
        }
        Destroing(this);
        Unsubscribe(this);
    }

    public void Init(AoeTemplate template)
    {
        // A second Init would re-subscribe to the template and start another poller, so it throws.
        // A null template also throws.
        if (Template != null)
        {
            throw new Exception("AoeObject template already not null");
        }

        if (template == null)
        {
            throw new Exception("AoeObject trying to init with null template");
        }

        // The lists are created before SubscribeObject and InitComplete, so code reacting to them
        // already sees non-null collections.
        TargetsInArea = new List<ICommonBehaviour>();
        Visitors = new List<ICommonBehaviour>();
        Template = template;
        Template.SubscribeObject(this);
        InitComplete(this);

        GameController.Instance.UnitRegister.UnitDied += OnUnitDied;

        bool tracking;
        // Tracking defaults to true. When it is false, no poll runs, TargetsInArea stays empty,
        // and TargetsUpdated and TargetAppeared never fire.
        template.Options.TryGetOption(Aoe.TemplateOption.TrackingUnits, out tracking, true);
        if (tracking)
        {
            // StartCoroutine runs the updater up to its first yield right away, so the first poll
            // happens inside Init. TargetsUpdaterStartDelayed only has an effect if it is set
            // before this point.
            StartCoroutine(TargetsUpdater());
        }

        TimeSpan lifeTime;
        template.Options.TryGetOption(Aoe.TemplateOption.LifeTime, out lifeTime, TimeSpan.FromSeconds(1));

        // A zero lifetime schedules no destruction, so the object lives until it is destroyed some
        // other way. The fallback when the option is absent is one second.
        if (lifeTime != TimeSpan.Zero)
        {
            Destroy(gameObject, (float)lifeTime.TotalSeconds);
        }
    }

    private void OnUnitDied(ICommonBehaviour obj)
    {
        if (Visitors.Contains(obj))
            Visitors.Remove(obj);
    }

    /// <summary>
    /// The coroutine waits in fixed steps while the delay flag is set, then loops forever. Each
    /// pass polls the units, diffs them against the previous TargetsInArea, raises the events, and
    /// waits updateDelay seconds by summing fixedDeltaTime. For example, a delay of 1 with a step
    /// of 0.02 waits 50 fixed steps.
    /// </summary>
    private IEnumerator TargetsUpdater()
    {
        while (TargetsUpdaterStartDelayed)
        {
            yield return new WaitForFixedUpdate();
        }

        float updateDelay;
        Template.Options.TryGetOption(Aoe.TemplateOption.TargetsUpdateDelay, out updateDelay, 1f);

        while (true)
        {
            UnitRegister register = GameController.Instance.UnitRegister;
            List<ICommonBehaviour> currentTargets = register.Units.Where(c => IsTargetInMeleeZone(c)).ToList();
            // Newcomers are found by comparing against the list from the previous poll, so a unit
            // that stays inside is reported only once.
            List<ICommonBehaviour> newTargets = currentTargets.Where(c => !TargetsInArea.Contains(c)).ToList();
            TargetsInArea = currentTargets;

            // The flag is true only on the first pass. TargetsUpdated fires before TargetAppeared,
            // so its handlers already see newcomers in TargetsInArea.
            TargetsUpdated(this, !WasTargetsUpdated);
            WasTargetsUpdated = true;

            foreach (ICommonBehaviour target in newTargets)
            {
                // firstTime must be computed before the Add below. Otherwise every appearance
                // would look like a repeat.
                bool firstTime = !Visitors.Contains(target);
                TargetAppeared(this, target, firstTime);
                Visitors.Add(target);
            }

            float elapsed = 0;
            while (elapsed < updateDelay)
            {
                yield return new WaitForFixedUpdate();
                elapsed += Time.fixedDeltaTime;
            }
        }
    }

    /// <summary>
    /// Null targets are rejected. A unit counts as inside when both its x span and its z span give
    /// a non-negative intersection size with the area's edges.
    /// </summary>
    private bool IsTargetInMeleeZone(ICommonBehaviour target)
    {
        if (target == null)
            return false;

        float targetLeft = target.Left;
        float targetRight = target.Right;

        bool haveHorizontalIntersection = UnitMath.GetIntersectionSizeOf2Segments(targetLeft, targetRight, ColliderLeft, ColliderRight) >= 0;
        if (haveHorizontalIntersection && IsTargetInVerticalMeleeZone(target))
            return true;

        return false;
    }

    private bool IsTargetInVerticalMeleeZone(ICommonBehaviour target)
    {
        float targetFront = target.Front;
        float targetback = target.Back;

        bool haveVerticalIntersection = UnitMath.GetIntersectionSizeOf2Segments(targetFront, targetback, ColliderFront, ColliderBack) >= 0;
        return haveVerticalIntersection;
    }

    /// <summary>
    /// Forwards an outside event, such as Aoe.Event.Spawn, to EventRaised listeners.
    /// </summary>
    public void RaiseEvent(Aoe.Event eventType)
    {
        EventRaised(this, eventType);
    }
}
