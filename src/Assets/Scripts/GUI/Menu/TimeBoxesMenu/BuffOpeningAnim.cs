/*
 * Drives an Animator's "Main" state through IsPlaying. Starting restarts it from the beginning.
 * Stopping rewinds it, evaluates one frame and disables the Animator so the first pose stays.
 * Setting the current value again is ignored.
 */
using UnityEngine;

public class BuffOpeningAnim : MonoBehaviour
{
	[SerializeField] private Animator guyAnimator;

	private int animMain;

	/// <summary>
	/// Starts as true, so the first call that has any effect is setting it to false.
	/// </summary>
	private bool isPlaying = true;

	public bool IsPlaying
	{
		get { return isPlaying; }
		set { SetPlaying(value); }
	}

	private void Awake()
	{
		animMain = Animator.StringToHash("Main");
	}

	private void SetPlaying(bool value)
	{
		if (isPlaying == value)
			return;

		isPlaying = value;

		if (value)
		{
			guyAnimator.enabled = true;
			guyAnimator.Play(animMain, 0, 0.0f);
		}
		else
		{
			guyAnimator.Play(animMain, 0, 0.0f);
			guyAnimator.Update(0);
			guyAnimator.enabled = false;
		}
	}
}
