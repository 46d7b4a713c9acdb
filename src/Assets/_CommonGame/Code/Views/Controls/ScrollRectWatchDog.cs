/*
 * Gives the base scroll watchdog the velocity of the ScrollRect on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectWatchDog : ScrollWatchDogAbstract
{
	private ScrollRect scrollView;

	protected override void Awake()
	{
		base.Awake();
		this.scrollView = GetComponent<ScrollRect>();
	}

	protected override Vector2 GetScrollVelocity()
	{
		return scrollView.velocity;
	}
}
