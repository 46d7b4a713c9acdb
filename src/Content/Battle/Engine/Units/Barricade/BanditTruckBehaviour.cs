/*
 * Runs a truck that acts as a team's base unit. InitTruck, which needs the controller fetched in
 * Awake, sets size and health and registers the unit. It then starts a fixed-step loop that sends
 * the waiting car off once per attack cooldown while the battle is in progress. Hits are ignored
 * unless the battle is in progress and the car is neither slowing nor backing away. Accepted hits
 * subtract health and show feedback. The lethal hit unregisters the unit, raises base destroyed
 * and starts a three-explosion sequence that ends by raising ExplosionsFinished.
 */
using System.Collections;
using UnityEngine;
using Content;
using System;

public class BanditTruckBehaviour : CommonBaseBehaviour
{
	private BanditTruckController Truck { get; set; }
	private float AttackTimer { get; set; }
	
	public override CreatureTemplate.CreatureType CreatureType
	{
		get { return CreatureTemplate.CreatureType.z_base; }
	}
	
	protected override void Awake()
	{
		base.Awake();
		this.Truck = this.GetComponent<BanditTruckController>();
	}
	
	/// <summary>
	/// Must run after Awake, since it uses Truck. The type is set to Base before RegisterUnit
	/// because the register throws for a unit whose type is still None.
	/// </summary>
	public void InitTruck(UnitTeam team, int hp)
	{
		this.Init(team);
		this.Width = 246;
		base.Depth = 10;
		
		this.HealthPoints = new HealthPoints(hp);
		this.HealthBar.Init(this.HealthPoints, true);
		
		this.Type = UnitType.Base;
		
		GameController.Instance.UnitRegister.RegisterUnit(this);
		this.InitSounds();
		SoundManager.Instance.AddBattleAudioChecker(
			this.Truck.CarAudioSource, 
			paused => !paused
		);
		
		this.AttackTimer = 0f;
		this.Truck.CreateBanditBill();
		this.Truck.ListenHpChange();
		
		base.StartCoroutine(this.CoMain());
	}
	
	private IEnumerator CoMain()
	{
		while (!this.IsDead)
		{
			// The timer only advances while the car waits during an in-progress battle, so time
			// spent moving or paused is not counted toward the cooldown.
			if (this.Truck.CarState == CommonCar.State.Waiting && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
			{
				this.AttackTimer += Time.fixedDeltaTime;

				int cooldown = BattleParams.Instance.BanditTruckAttackCooldown;
				// The overshoot is kept rather than zeroed. With a cooldown of 5 and the timer at
				// 5.02, it drops to 0.02, so the period does not drift by a step each cycle.
				if (this.AttackTimer > cooldown)
				{
					this.AttackTimer -= cooldown;
					this.Truck.CarState = CommonCar.State.Moving;
				}
			}
			
			yield return new WaitForFixedUpdate();
		}
	}
	
	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options = null)
	{
		// The hit sound plays even for hits that are then ignored below.
		this.PlayBarricadeAttackedSound();
		
		if (this.IsDead) return false;
		
		// Если идет атака всех союзников, удар не засчитываем.
		if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
			return false;
		
		// Если отъезжаем, удар не засчитываем.
		if (this.Truck.CarState == CommonCar.State.Slows ||
			this.Truck.CarState == CommonCar.State.MoveBack)
			return false;
		
		// A transform passed in the options gives both the spark spot and the damage text spot.
		var sparkPos = options.TryGet<Transform>(AttackOption.TransformPosition, null);
		if (sparkPos != null)
			this.SpawnSparkOnHit(sparkPos.position);
		
		base.Attacked(dealer, damage, dmgType, dmgDirX, options);
		
		// The damage text is placed at the spark transform if given, else at the dealer, else at
		// the truck itself, then shifted 20 units along x.
		Vector3 pos = Vector3.zero;
		if (sparkPos != null)
			pos = sparkPos.position;
		else if (dealer != null)
			pos = dealer.XYZ;
		else 
			pos = this.transform.position;
		
		this.HealthPoints.Subtract(damage, options.TryGet<bool>(AttackOption.DamagePastShield, false));
		this.DoBlinkOnHit();
		this.SpawnDamageTextOnHit(pos + new Vector3(20f, 0f, 0f), damage);
		this.Truck.ShakeCarcassOnHit();
		
		// After this hit IsDead stays true, so every later call returns early, and unregistering
		// and the explosions happen once.
		if (this.IsDead) 
		{
			GameController.Instance.UnitRegister.UnregisterUnit(this);
			this.RaiseBaseDestroyed();
			base.StartCoroutine(this.CoExplosions());
			return true;
		}

		return false;
	}
	
	public event Action ExplosionsFinished = () => { return; };
	
	private IEnumerator CoExplosions()
	{
		if (this.Truck != null)
		{
			// The explosions wait until the car has stopped slowing.
			while (this.Truck.CarState == CommonCar.State.Slows)
				yield return new WaitForFixedUpdate();
		}
				
		// There are three explosions 0.3 seconds apart in fixed time. The truck disengages and
		// starts backing away after the first, and ExplosionsFinished fires 0.3 seconds after the
		// third.
		float delay = 0.3f;
		float endTime = 0;
		
		// взрыв 1
		this.MakeExplosion(-70f, 15f);
		
		endTime = Time.fixedTime + delay;
		while (Time.fixedTime < endTime)
			yield return new WaitForFixedUpdate();
		
		this.Truck.BanditBill.SetShouldEngage(false);
		this.Truck.CarState = CommonCar.State.MoveBack;
		
		// взрыв 2
		this.MakeExplosion(0, 10f);
		
		endTime = Time.fixedTime + delay;
		while (Time.fixedTime < endTime)
			yield return new WaitForFixedUpdate();
		
		// взрыв 3
		this.MakeExplosion(-35f, 12f);
		
		endTime = Time.fixedTime + delay;
		while (Time.fixedTime < endTime)
			yield return new WaitForFixedUpdate();
		
		this.ExplosionsFinished();
	}
	
	/// <summary>
	/// x and y offset the explosion from the carcass sprite, and the small negative z separates it
	/// from the carcass plane.
	/// </summary>
	private void MakeExplosion(float x, float y)
	{
		this.PlayBarricadeExplosionSound();
		
		var boom = Instantiate(this.Truck.ExplosionPrefab);
		// It is parented without keeping its world position, then placed in world space on the
		// next line.
		boom.transform.SetParent(GameController.Instance.EffectsParent, false);
		boom.transform.position = this.Truck.CarcassSprite.transform.position
			+ new Vector3(x, y, -0.01f);
	}
}
