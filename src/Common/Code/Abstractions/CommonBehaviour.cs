/*
 * Base Unity component for units. It exposes the world position both as 3D and as ground-plane XZ,
 * and derives a box footprint from Width and Depth around that position. It holds a team that must
 * be set through Init before it is read, and raises attack, freeze and death notifications as
 * events. Subclasses override the virtual hooks, and several of them throw NotImplementedException
 * in this base. Moving through XZ or calling Init re-runs the PositionChecker clickable-zone
 * check.
 */
using System;
using UnityEngine;

public delegate void WasAttackedDelegateMul(ICommonBehaviour dealer, ICommonBehaviour target, int damage, float att_mul, DamageType dmgType, int dmgDirX, AttackOptions options);

public abstract class CommonBehaviour : MonoBehaviour, ICommonBehaviour
{
    private UnitTeam team;
    private UnitType type = UnitType.None;
    private float speedPPS;

    /// <summary>
    /// Starting with an empty delegate lets the event be raised without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event WasAttackedDelegate WasAttacked = delegate { };

    public event Action<ICommonBehaviour, bool> Died = delegate { };

    public Vector3 XYZ
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    /// <summary>
    /// Vector2.y carries world z and the height is kept, so setting (3,5) on position (1,2,4) gives
    /// (3,2,5).
    /// </summary>
    public Vector2 XZ
    {
        get
        {
            var pos = transform.position;
            return new Vector2(pos.x, pos.z);
        }
        set
        {
            var pos = transform.position;
            pos.x = value.x;
            pos.z = value.y;
            transform.position = pos;
            PositionChecker.CheckBehaviourInClicableZoneLocating(this);
        }
    }

    public UnitType Type
    {
        get { return type; }
        set { type = value; }
    }

    public virtual float SpeedPPS
    {
        get { return speedPPS; }
        set { speedPPS = value; }
    }

    public virtual bool IsDead
    {
        get { throw new NotImplementedException(); }
    }

    public virtual CreatureTemplate.CreatureType CreatureType
    {
        get { throw new NotImplementedException(); }
    }

    public UnitTeam Team
    {
        get
        {
            // Reading Team before Init has assigned a value other than None throws.
            if (team == UnitTeam.None)
                throw new UnityException("Team not set for unit " + this);
            return team;
        }
    }

    public float Width { get; protected set; }

    public float Depth { get; protected set; }

    /// <summary>
    /// The edges describe a footprint centred on the position; x=10 with Width=4 gives Left 8 and
    /// Right 12, and Front is the lower z edge.
    /// </summary>
    public float Left
    {
        get { return XYZ.x - Width / 2; }
    }

    public float Right
    {
        get { return XYZ.x + Width / 2; }
    }

    public float Front
    {
        get { return XYZ.z - Depth / 2; }
    }

    public float Back
    {
        get { return XYZ.z + Depth / 2; }
    }

    public bool Disintegrated { get; private set; }

    public bool InClickableZone { get; set; }

    public bool IsFreezed { get; private set; }

    public event Action<ICommonBehaviour> FreezeEffectChanged;

    public virtual int GetAttackFreeze()
    {
        throw new NotImplementedException();
    }

    public virtual void SetFreezeEffect(bool isFreezeActive)
    {
        // Repeated sets are ignored, so the hook and the event fire only on a real change.
        if (IsFreezed == isFreezeActive)
            return;

        IsFreezed = isFreezeActive;
        ApplyFreezeEffect();
        FreezeEffectChanged(this);
    }

    protected virtual void ApplyFreezeEffect()
    {
    }

    public virtual void Init(UnitTeam team)
    {
        this.team = team;
        PositionChecker.CheckBehaviourInClicableZoneLocating(this);
    }

    public virtual void Destroy()
    {
    }

    public virtual bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        // The base only notifies listeners and returns false.
        WasAttacked(dealer, this, damage, dmgType, dmgDirX, options);
        return false;
    }

    public virtual void Heal(int healValue)
    {
    }

    public virtual void SpawnerInitialization(Spawner.SpawnInfo info)
    {
    }

    protected void MarkDisintegrated()
    {
        Disintegrated = true;
    }

    public void RaiseDied()
    {
        // Listeners learn whether MarkDisintegrated ran before this call.
        Died(this, Disintegrated);
    }

    public virtual void ClipChangingCallback(int clip)
    {
    }
}
