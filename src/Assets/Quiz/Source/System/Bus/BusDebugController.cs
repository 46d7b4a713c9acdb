/*
 * Debug keypad controls for a bus presenter given through Init. Keys 1, 0 and 8 start rolling,
 * stop rolling and jump, and each returns early, so only one of them acts per frame. Holding 4 or
 * 6 changes the wheel animation speed, and 5 sets it to zero.
 */
using UnityEngine;
public class BusDebugController : MonoBehaviour
{
	private const float WheelsAcceleration = 2f;
	private BusPresenter busPresenter;
	private float wheelsSpeed;

	public void Init(BusPresenter busPresenter)
	{
		this.busPresenter = busPresenter;
	}

	private void Update()
	{
		if (busPresenter == null)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Keypad1))
		{
			busPresenter.Skin.LayerEffects.StartRolling(-1);
			return;
		}
		if (Input.GetKeyDown(KeyCode.Keypad0))
		{
			busPresenter.Skin.LayerEffects.StopRolling();
			return;
		}
		if (Input.GetKeyDown(KeyCode.Keypad8))
		{
			busPresenter.Skin.LayerEffects.Jump();
			return;
		}

		// Speed changes by 2 per second while the key is held and has no bound. Holding 6 for 1.5
		// s from rest gives a speed of 3.
		if (Input.GetKey(KeyCode.Keypad4))
		{
			wheelsSpeed -= WheelsAcceleration * Time.deltaTime;
			busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
		}
		else if (Input.GetKey(KeyCode.Keypad6))
		{
			wheelsSpeed += WheelsAcceleration * Time.deltaTime;
			busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
		}
		else if (Input.GetKeyDown(KeyCode.Keypad5))
		{
			wheelsSpeed = 0;
			busPresenter.Wheels.SetAnimationSpeed(wheelsSpeed);
		}
	}
}
