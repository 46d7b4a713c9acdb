/*
 * A debug tool for changing units while the game runs. A UI button cycles through the actions, and
 * its label shows the current one; Escape, K and D jump straight to None, Kill and KillLikeBus. On
 * each frame, Update handles those shortcuts first. In Indication mode it then reads the keypad
 * keys. In the other action modes, on a left click it maps the mouse onto the battle plane, finds
 * the nearest registered unit, and applies the action if that unit is within 20 units of the
 * click.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DebugUnitActions : MonoBehaviour
{
	private enum Mode
	{
		None = 0,
		Indication = 1,
		Push = 2,
		Freeze = 3,
		Kill = 4,
		Damage = 5,
		Fire = 6,
		KillLikeBus = 7
	}

	#pragma warning disable 649

	[SerializeField]
	private Button button;

	[SerializeField]
	private Text buttonLabel;

	#pragma warning restore 649

	private Mode mode;

	private void Awake()
	{
		UpdateButtonText();
		button.onClick.AddListener(OnButtonClick);
	}

	private void OnButtonClick()
	{
		// The wrap relies on the enum values being contiguous from zero. For example, KillLikeBus
		// (7) plus 1 gives 8, which equals the value count, so the mode returns to None.
		var modesCount = Enum.GetValues(typeof(Mode)).Length;
		var currentMode = (int)mode + 1;
		if (currentMode >= modesCount)
		{
			currentMode = 0;
		}
		mode = (Mode)currentMode;

		UpdateButtonText();
	}

	private void UpdateIndication()
	{
		CommonUnitBehaviour target;
		// Keypad0 turns off the morale manager for the whole game and clears the nearest unit's
		// indications and temper. It returns early, so other keypad keys pressed in the same frame
		// are ignored.
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			target = FindNearestAsUnit();
			if (target == null)
			{
				return;
			}
			GameController.Instance.MoraleV2Manager.IsEnabled = false;
			target.BattleUnit.StopAllMoraleIndications();
			target.Creature.Agility = 0;
			target.Creature.Aggression = 0;
			return;
		}

		// 0 matches AnimationType.None, its first member. When several keys go down in one frame,
		// the last check wins, so Keypad4 overrides Keypad1.
		var type = 0;
		if (Input.GetKeyDown(KeyCode.Keypad1))
		{
			type = (int)FearAndRageAnimation.AnimationType.Fear;
		}
		if (Input.GetKeyDown(KeyCode.Keypad2))
		{
			type = (int)FearAndRageAnimation.AnimationType.Rage;
		}
		if (Input.GetKeyDown(KeyCode.Keypad3))
		{
			type = (int)FearAndRageAnimation.AnimationType.Elite;
		}
		if (Input.GetKeyDown(KeyCode.Keypad4))
		{
			type = (int)FearAndRageAnimation.AnimationType.Necromancer;
		}

		if (type == (int)FearAndRageAnimation.AnimationType.None)
		{
			return;
		}

		target = FindNearestAsUnit();
		if (target == null)
		{
			return;
		}
		target.BattleUnit.StartMoraleIndication((FearAndRageAnimation.AnimationType)type);
	}

	private Vector2 GetBattlePoint()
	{
		Vector3 battlePoint;
		Vector3 offset;
		ScreenUtils.ScreenToBattlePoint(GameController.Instance.MainCamera,
			Input.mousePosition,
			0f,
			out battlePoint,
			out offset,
			-180f,
			230f
		);
		// The Y of the result holds the world Z, so distances are measured on the ground plane.
		return new Vector2(battlePoint.x, battlePoint.z);
	}

	private ICommonBehaviour FindNearestCreature(Vector2 battlePointV2)
	{
		// Sorts every registered unit by distance to the point and takes the first one. An empty
		// register gives null.
		var suitableObject = GameController.Instance.UnitRegister.Units
			.OrderBy(c => Vector2.Distance(battlePointV2, c.XZ)).FirstOrDefault();

		return suitableObject;
	}

	private ICommonBehaviour FindNearestCreature() => FindNearestCreature(GetBattlePoint());

	/// <summary>
	/// Gives null for behaviours that are not CommonUnitBehaviour, as well as when no unit exists.
	/// </summary>
	private CommonUnitBehaviour FindNearestAsUnit() => FindNearestCreature() as CommonUnitBehaviour;

	private void Update()
	{
		// Only one shortcut applies per frame. It is set before the switch, so a click in the same
		// frame already uses the new mode.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			mode = Mode.None;
			UpdateButtonText();
		}
		else if (Input.GetKeyDown(KeyCode.K))
		{
			mode = Mode.Kill;
			UpdateButtonText();
		}
		else if (Input.GetKeyDown(KeyCode.D))
		{
			mode = Mode.KillLikeBus;
			UpdateButtonText();
		}

		switch (mode)
		{
			case Mode.None:
				break;

			case Mode.Indication:
				UpdateIndication();
				break;

			default:
				// Actions fire only on the frame the left mouse button goes down.
				if (!Input.GetMouseButtonDown(0))
				{
					break;
				}

				var targetPointV2 = GetBattlePoint();
				var target = FindNearestCreature(targetPointV2);
				if (target == null)
				{
					break;
				}

				// A click more than 20 battle units from the nearest unit does nothing.
				if (Vector2.Distance(targetPointV2, target.XZ) > 20)
				{
					break;
				}

				var targetUnit = target as CommonUnitBehaviour;
				// Non-unit targets use side 1. Units get the opposite of their own move direction,
				// so hits and pushes go against their travel.
				var movementSide = 1;
				if (targetUnit != null)
				{
					movementSide = -targetUnit.Targeter.MoveDirectionX;
				}

				switch (mode)
				{
					case Mode.None:
						break;

					case Mode.Damage:
						// Applies 1 melee damage with no attacker. Kill below uses int.MaxValue
						// for the same call.
						AttackManager.DoAttack(null, target, 1, DamageType.Melee, movementSide);
						break;

					case Mode.Freeze:
						GameController.Instance.FreezeManager.AddZoneFreeze(target, (float)TimeSpan.FromSeconds(5).TotalSeconds);
						break;

					case Mode.Kill:
						AttackManager.DoAttack(null, target, int.MaxValue, DamageType.Melee, movementSide);
						break;

					case Mode.Push:
						if (GameController.Instance.PushManager.IsCanApplyPushTo(target))
						{
							GameController.Instance.PushManager.ApplyPushTo(target, 5, movementSide, PushManager.PushTime);
						}
						break;

					case Mode.Fire:
						GameController.Instance.FireManager.MakeRepeatDamage(target, TimeSpan.FromSeconds(1), 5);
						break;

					case Mode.KillLikeBus:
						CarBumper.KillByBumper(target as CommonBehaviour);
						break;

					default:
						// Indication never reaches this switch because the outer one handles it.
						// Any other unlisted value throws.
						throw new Exception("Invalid debug action: " + mode);
				}
				break;
		}
	}

	private void UpdateButtonText()
	{
		buttonLabel.text = mode.ToString();
	}
}
