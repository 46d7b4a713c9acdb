/*
 * Gives the base scroll watchdog the velocity of the InverseScrollRect on the same object.
 */
using UnityEngine;

public class InverseScrollRectWatchDog : ScrollWatchDogAbstract
{
	private InverseScrollRect scrollView;

	protected override void Awake()
	{
		base.Awake();
		this.scrollView = GetComponent<InverseScrollRect>();
	}

	protected override Vector2 GetScrollVelocity()
	{
		return scrollView.velocity;
	}
}
