/*
 * Moves a projectile in a straight line from its spawn point and applies a weapon's damage to the
 * first valid unit it touches. Init must run right after instantiation: it copies the weapon's
 * speed, range and damage, picks a random spread direction, sets up the sprite and collider
 * height, and chooses the collision layer that decides which team it can hit. FixedUpdate
 * recomputes the position from elapsed time and removes the bullet past its range. OnTriggerEnter
 * skips nearby friendlies, bases and supports, and sends damage through the attack manager or, for
 * fire, the fire manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Bullet : MonoBehaviour
{
    [SerializeField] private SpriteRenderer icon;
    [SerializeField] private SpriteHolder holder;
    private float bulletSpeed;
    private float bulletMaxDist;

    private Damage dmg;
    private Vector3 moveDirection;
    private Vector3 startPos;
    private float timeLived;
    private int friendlyLayer;
    private int friendlyFireMinDist;
    private bool visibleBullet;
    private Vector3 shooterPos;
    private ICommonBehaviour dealer;
    private SphereCollider sphereCollider;

    /// <summary>
    /// Sprite offset and collider height per weapon type. Init reads it only for visible bullets,
    /// so those must use one of the three weapon types added in the static constructor, or the
    /// indexer throws.
    /// </summary>
    private static readonly Dictionary<Weapon.WeaponType, BulletInfo> bulletInfos;

    struct BulletInfo
    {
        public float SpriteOffsetY { get; set; }
        public float BulletPosY { get; set; }

    }

    static Bullet()
    {
        var infos = new Dictionary<Weapon.WeaponType, BulletInfo>();
        infos.Add(Weapon.WeaponType.Shotgun, new BulletInfo()
        {
            SpriteOffsetY = -1,
            BulletPosY = 23,
            
        });
        infos.Add(Weapon.WeaponType.Smoker, new BulletInfo()
        {
            SpriteOffsetY = 0,
            BulletPosY = 30,
            
        });
        infos.Add(Weapon.WeaponType.Spas, new BulletInfo()
        {
            SpriteOffsetY = -1,
            BulletPosY = 24,
            
        });

        bulletInfos = infos;

    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 1);
    }

    private void Awake()
    {
        // Cached here because Init moves the collider center and runs after Awake.
        sphereCollider = GetComponent<SphereCollider>();
    }

    public void Init(ICommonBehaviour dealer, Weapon weapon, Vector3 shooterPos, float shootAngleDegrees, int friendlyLayer,
        int shooterMoveDirectionX, UnitTeam team)
    {
        this.dealer = dealer;
        startPos = transform.position;
        bulletSpeed = weapon.BulletSpeed;
        bulletMaxDist = weapon.BulletMaxDist;
        dmg = new Damage(weapon.Damage.Type, weapon.Damage.Value, 0f);
        visibleBullet = weapon.BulletsVisible;
        this.friendlyLayer = friendlyLayer;
        friendlyFireMinDist = weapon.FriendlyFireMinDist;
        this.shooterPos = shooterPos;

        var angleRadians = shootAngleDegrees * Mathf.Deg2Rad;
        // Spread is centred on straight ahead. For example, 10 degrees is about 0.1745 rad, so the
        // offset is drawn from about -0.087 to 0.087 rad; x is scaled by the shooter's facing
        // (plus or minus 1) and z by the sine, so y never changes.
        var signAngleRadians = Random.Range(-angleRadians / 2f, angleRadians / 2f);
        moveDirection = new Vector3(Mathf.Cos(signAngleRadians) * shooterMoveDirectionX, 0f,
            Mathf.Sin(signAngleRadians));

        if (visibleBullet)
        {
            icon.sprite = holder.GetSprite("bullet_" + weapon.Type);

            var bulletInfo = bulletInfos[weapon.Type];

            icon.transform.localPosition = new Vector3(0f, bulletInfo.SpriteOffsetY, 0f);
            sphereCollider.center = new Vector3(0, bulletInfo.BulletPosY, 0);
        }
        else
        {
            icon.gameObject.SetActive(false);
            // Hidden bullets have no entry lookup and use a fixed collider height of 25.
            sphereCollider.center = new Vector3(0, 25, 0);
        }

        // Random.Range with ints returns 0..99, so a FriendlyFireChance of 30 succeeds on rolls
        // 0..29, which is 30%. The all-attacker layer then lets the bullet hit either team.
        var friendlyFire = BattleParams.Instance.FriendlyFireOn &&
            weapon.FriendlyFireChance > Random.Range(0, 100);

        if (friendlyFire)
        {
            gameObject.layer = Layers.LayerAllAttacker;
        }
        else
        {
            gameObject.layer = team == UnitTeam.Left ? Layers.LayerLeftTeamAttacker : Layers.LayerRightTeamAttacker;
        }
    }

    private void FixedUpdate()
    {
        // Position is derived from the start point rather than accumulated. With speed 200 and 0.5
        // s lived, the bullet sits 100 units along moveDirection. timeLived advances after the
        // move, so the first step keeps it at startPos.
        var pos = startPos + bulletSpeed * timeLived * moveDirection;

        // Only horizontal x travel counts toward the range limit; z spread is ignored.
        if (Mathf.Abs(pos.x - startPos.x) > bulletMaxDist)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = pos;
        timeLived += Time.fixedDeltaTime;
    }

    private void OnTriggerEnter(Collider coll)
    {
        var target = coll.GetComponentInParent<CommonBehaviour>();

        if (target == null)
        {
            return;
        }

        // A friendly hit is ignored while the target is within friendlyFireMinDist on x of where
        // the shooter stood at Init. For example, with a minimum of 50, shooter x 100 and target x
        // 130, |30| is 50 or less, so the bullet passes through and keeps flying.
        var friendlyFire = coll.gameObject.layer == friendlyLayer;
        if (friendlyFire)
        {
            float distanceToTargetX = coll.transform.position.x - shooterPos.x;

            if (Math.Abs(distanceToTargetX) <= friendlyFireMinDist)
            {
                return; //cancel attack
            }
        }

        // Bases and supports are skipped without destroying the bullet.
        if (target.Type == UnitType.Base ||
            target.Type == UnitType.Support)
        {
            return;
        }

        var dmgDirX = moveDirection.x > 0 ? 1 : -1;
        var fireManager = GameController.Instance.FireManager;
        
        switch (dmg.Type)
        {
            case DamageType.Fire:
                // Fire bullets hurt only burnable targets. The fire manager applies repeated
                // damage credited to the dealer, and the DoAttack call that follows only shows the
                // hit, with no sound and no damage effect. A non-burnable target takes nothing,
                // but the bullet is still consumed.
                if (FireManager.CanBurnTarget(target))
                {
                    fireManager.MakeRepeatDamage(target, FireManager.DefaultInterval, dmg.Value, dealer);
                    Action<AttackOptions> onlyVisualAttack = options =>
                    {
                        options[AttackOption.TransformPosition] = transform;
                        options[AttackOption.PlaySound] = false;
                        options[AttackOption.DenySpawnDamageEffect] = true;
                    };

                    AttackManager.DoAttack(null, target, dmg.Value, dmg.Type, dmgDirX, onlyVisualAttack);
                }
                break;
            default:
                Action<AttackOptions> defaultAttack = options =>
                {
                    options[AttackOption.TransformPosition] = transform;
                };

                AttackManager.DoAttack(null, target, dmg.Value, dmg.Type, dmgDirX, defaultAttack);
                break;
        }

        // Deactivated first because Destroy only takes effect later in the frame, and this stops
        // further trigger hits before then.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
