/*
 * Shows a burning zone for an area-of-effect object as a set of idle fire sprites, then removes
 * itself once every fire has faded. AoeSubscribe reads the zone's lifetime. A Barrel zone spawns
 * its fires at once. An ItemDrop zone plays a start clip whose animation events drive OnTriggered
 * through three stages: start the clock and sound, spawn the fires, hide the start sprite.
 * SpawnIdleFire places fires on random distinct offsets and starts CoDestroy. CoDestroy hides each
 * fire once its lifetime has passed since startTime, then destroys everything when all fires
 * report IsHided.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FireZoneEffect : MonoBehaviour, IAoeEffectSubscriber
{
    public enum FireType
    {
        None,
        Barrel,
        ItemDrop,
    }

    [SerializeField] Animator animator;
    [SerializeField] AnimationEventHandler animationHandler;
    [SerializeField] AudioSource audioSource;
    [SerializeField] SpriteRenderer sprite;
    [SerializeField] ApplySpriteOffsetY spriteHolder;
    [SerializeField] GameObject idleFirePref;
    [SerializeField] FireType fireType;
    /// <summary>
    /// Each fire consumes one entry of positionsForIdleFire, so this count must stay at or below
    /// the number of offsets left in that list.
    /// </summary>
    [SerializeField] float firesCount;

    /// <summary>
    /// Offsets in local x/z units; SpawnIdleFire removes each entry it uses, so no two fires share
    /// a spot.
    /// </summary>
    List<Vector2> positionsForIdleFire = new List<Vector2>()
    {
        new Vector2(-32, -16),
        new Vector2(-30, -8),

        new Vector2(4, -3),
        new Vector2(4, -24),
        new Vector2(4, 9),
        new Vector2(4, -12),

        new Vector2(28, 9),
        new Vector2(28, -4),
        new Vector2(28, -13),

        new Vector2(40, -9),
        new Vector2(35, 0),
        new Vector2(40, 9),

        new Vector2(18, 9),
        new Vector2(18, 2),
        new Vector2(18, -12),
        new Vector2(18, -20),

        new Vector2(-12, -20),
        new Vector2(-12, -12),
        new Vector2(-12, 1),
        new Vector2(-12, 6),
    };

    AoeObject AoeParent { get; set; }
    /// <summary>
    /// Whole seconds, from the template's LifeTime rounded to the nearest second.
    /// </summary>
    float BurningTime { get; set; }


    const string ClipName = "molotov_start";
    int triggerCount = 0;
    float startTime;

    List<FxIdleFire> idleFires;

    public void AoeSubscribe(AoeObject aoe)
    {
        AoeParent = aoe;
        transform.SetParent(GameController.Instance.EffectsParent, true);

        TimeSpan burningTime;
        // When the template has no LifeTime option, one second is used.
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.LifeTime, out burningTime, TimeSpan.FromSeconds(1));

        // For example, a lifetime of 2.6 s gives a BurningTime of 3.
        BurningTime = (int) Math.Round(burningTime.TotalSeconds);


        idleFires = new List<FxIdleFire>();

        switch (fireType)
        {
            case FireType.Barrel:
            {
                // A Barrel zone starts its clock here; an ItemDrop zone starts it on the first
                // animation event instead.
                startTime = Time.fixedTime;
                SpawnIdleFire();
                break;                
            }
            case FireType.ItemDrop:
            {
                // Holds the AoE's target updates back until the start clip fires its first event,
                // where OnTriggered releases them.
                aoe.TargetsUpdaterStartDelayed = true;
                animationHandler.AnimationEvent = OnTriggered;
                animator.Play(ClipName);
                break;
            }
            default:
            {
                throw new Exception("FireZone invalid type: " + fireType);
            }
        }
    }

    void OnTriggered()
    {
        // Each animation event advances one stage; from the fourth event on, only the counter
        // changes.
        if (triggerCount == 0)
        {
            startTime = Time.fixedTime;
            SoundManager.Instance.PlayMolotov(audioSource);
            AoeParent.TargetsUpdaterStartDelayed = false;
        }
        else if(triggerCount == 1)
            SpawnIdleFire();
        else if(triggerCount == 2)
        {
            // Alpha zero hides the start sprite while the object stays alive to own the fires.
            if (sprite != null)
                sprite.color = new Color(1, 1, 1, 0);
        }

        triggerCount++;
    }

    void SpawnIdleFire()
    {
        for (int i = 0; i < firesCount; i++)
        {            
            int index = UnityEngine.Random.Range(0, positionsForIdleFire.Count);
            Vector2 pos = positionsForIdleFire[index];
            positionsForIdleFire.RemoveAt(index);

            // A fixed shift is added to every offset before placement.
            pos += new Vector2(-8.85f, 5.4f);

            var idleFireObj = Instantiate(idleFirePref);
            var fxIdle = idleFireObj.GetComponent<FxIdleFire>();
            idleFireObj.transform.SetParent(transform, false);
            // The offset's y becomes world z, and world y stays at this object's height.
            idleFireObj.transform.position = transform.position + new Vector3(pos.x, 0, pos.y);
            // The float overload gives a value between BurningTime - 1 and BurningTime + 1, so
            // BurningTime 3 yields 2 to 4 seconds, measured from startTime.
            fxIdle.LifeTime = UnityEngine.Random.Range(BurningTime - 1, BurningTime + 1);

            idleFires.Add(fxIdle);
        }

        StartCoroutine(CoDestroy());
    }

    System.Collections.IEnumerator CoDestroy()
    {
        while (true)
        {
            float elapsed = Time.fixedTime - startTime;

            for (int i = 0; i < idleFires.Count; i++)
            {
                if(idleFires[i].LifeTime <= elapsed)
                {
                    idleFires[i].Hide();
                }
            }

            int hidedCount = 0;

            for (int i = 0; i < idleFires.Count; i++)
            {
                if (idleFires[i].IsHided)
                    hidedCount++;
            }

            // A fire counts only once both its fade and its smoke are done; with zero fires the
            // loop ends on its first pass.
            if(hidedCount >= idleFires.Count)
                break;

            yield return new WaitForFixedUpdate();
        }

        for (int i = 0; i < idleFires.Count; i++)
        {
            Destroy(idleFires[i].gameObject);
        }

        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Clearing the callback stops the handler from calling OnTriggered on a destroyed object.
        if (animationHandler != null)
            animationHandler.AnimationEvent = null;
    }
}
