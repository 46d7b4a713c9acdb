/*
 * Relays animation callbacks to optional delegates: each On method invokes its matching delegate
 * if one is assigned and otherwise does nothing.
 */
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour
{
	public delegate void AnimationEventDelegate();

    public AnimationEventDelegate AnimationEvent { get; set; }
    public AnimationEventDelegate AnimationFreeze { get; set; }

	public void OnAnimationEvent()
	{
		if (AnimationEvent != null)
		{
			AnimationEvent();
		}
	}

    public void OnAnimationFreeze()
    {
        if (AnimationFreeze != null)
        {
            AnimationFreeze();
        }
    }
}
