/*
 * Rebuilds the body's position from several independent offsets on every change: a corpse offset
 * set from outside, a looping roll wave, a short dip on a hit and a hop on a jump. Each motion
 * drives its own float through a DOTween tween whose setter calls Apply. Apply recomputes the
 * holder's and each tracked layer's local position from the positions captured at construction, so
 * the motions overlap without drifting. Kill stops every tween but leaves the last applied pose in
 * place.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Motion of a car's body over its wheels: the body's layers sway while the car rolls, give on a hit,
/// hop on a jump, and sit at an offset (the "corpse" offset) that the car's moves tween.
/// </summary>
public class CarLayersEffects
{
	private const float RollPeriod = 0.3f;
	private const float RollAmplitude = 1f;
	private const float RollLayerPhase = 0.25f;
	private const float TouchDepth = 2f;
	private const float JumpHeight = 8f;

	private readonly List<Transform> layers = new List<Transform>();
	/// <summary>
	/// Base local positions, parallel to layers by index. Apply always adds to these, never to the
	/// current position.
	/// </summary>
	private readonly List<Vector3> layersPositions = new List<Vector3>();
	private readonly Transform holder;
	/// <summary>
	/// Captured once, so any other change to the holder's position is overwritten on the next
	/// Apply.
	/// </summary>
	private readonly Vector3 holderPosition;

	private float offsetX;
	private float offsetY;
	private float rollPhase;
	/// <summary>
	/// Sign of the per-layer phase step; it decides which end of the body the wave leads from.
	/// </summary>
	private int rollDirection;
	private float touchY;
	private float jumpY;

	private Tweener rollTween;
	private Sequence touchSequence;
	private Sequence jumpSequence;

	// the wheels stay on the road: only the body's layers move
	public CarLayersEffects(Transform wheels, Transform layerBack, Transform layerMiddle, Transform layerFront, Transform holder)
	{
		this.holder = holder;
		holderPosition = holder != null ? holder.localPosition : Vector3.zero;

		foreach (var layer in new[] { layerBack, layerMiddle, layerFront })
		{
			// a layer inside the holder already moves with it
			if (layer == null || IsInside(layer, holder))
				continue;

			// A layer's index in this list sets its roll phase, so a skipped layer moves every
			// later layer up by one slot.
			layers.Add(layer);
			layersPositions.Add(layer.localPosition);
		}
	}

	public bool IsRolling
	{
		get { return rollTween != null; }
	}

	public float GetCorpseOffset(bool x)
	{
		return x ? offsetX : offsetY;
	}

	public void SetCorpseOffset(float x, float y)
	{
		offsetX = x;
		offsetY = y;
		Apply();
	}

	public void StartRolling(int direction)
	{
		// Rolling again in the same direction keeps the running wave. A new direction restarts it
		// from phase 0 through StopRolling.
		if (rollTween != null && rollDirection == direction)
			return;

		StopRolling();
		rollDirection = direction;
		// rollPhase runs from 0 to 1 every 0.3 s and then restarts, giving one full sine cycle per
		// loop. OnKill clears the field, so IsRolling turns false once the tween is killed.
		rollTween = DOTween.To(() => rollPhase, v => { rollPhase = v; Apply(); }, 1f, RollPeriod)
			.SetEase(Ease.Linear)
			.SetLoops(-1, LoopType.Restart)
			.OnKill(() => rollTween = null);
	}

	public void StopRolling()
	{
		TweenUtils.KillAndNull(ref rollTween);
		rollPhase = 0f;
		// With the tween gone the roll term is zero, so this Apply settles the layers on their
		// base positions plus the offsets.
		Apply();
	}

	public void StartRollingTouch()
	{
		TweenUtils.KillAndNull(ref touchSequence);
		// Dips 2 units in 0.05 s, then returns over 0.25 s; the OutBack ease overshoots slightly
		// above rest before it settles.
		touchSequence = DOTween.Sequence()
			.Append(DOTween.To(() => touchY, v => { touchY = v; Apply(); }, -TouchDepth, 0.05f).SetEase(Ease.OutQuad))
			.Append(DOTween.To(() => touchY, v => { touchY = v; Apply(); }, 0f, 0.25f).SetEase(Ease.OutBack))
			.OnKill(() => touchSequence = null);
	}

	public void Jump()
	{
		// Killing the previous hop first means a new jump starts from the current jumpY instead of
		// stacking on it.
		TweenUtils.KillAndNull(ref jumpSequence);
		jumpSequence = DOTween.Sequence()
			.Append(DOTween.To(() => jumpY, v => { jumpY = v; Apply(); }, JumpHeight, 0.2f).SetEase(Ease.OutQuad))
			.Append(DOTween.To(() => jumpY, v => { jumpY = v; Apply(); }, 0f, 0.2f).SetEase(Ease.InQuad))
			.OnKill(() => jumpSequence = null);
	}

	public void Kill()
	{
		TweenUtils.KillAndNull(ref rollTween);
		TweenUtils.KillAndNull(ref touchSequence);
		TweenUtils.KillAndNull(ref jumpSequence);
	}

	private void Apply()
	{
		// Example: offsetY 3, touchY -1 mid-dip and jumpY 0 give a bodyY of 2, shared by the
		// holder and all layers.
		float bodyY = offsetY + touchY + jumpY;
		if (holder != null)
			holder.localPosition = holderPosition + new Vector3(offsetX, bodyY, 0f);

		for (int i = 0; i < layers.Count; i++)
		{
			if (layers[i] == null)
				continue;

			float roll = 0f;
			if (rollTween != null)
				roll = RollAmplitude * Mathf.Sin(2f * Mathf.PI * (rollPhase + i * RollLayerPhase * rollDirection));

			layers[i].localPosition = layersPositions[i] + new Vector3(offsetX, bodyY + roll, 0f);
		}
	}

	private static bool IsInside(Transform t, Transform parent)
	{
		if (parent == null)
			return false;

		// The walk starts at t's parent, so t being the parent itself counts as not inside.
		for (var p = t.parent; p != null; p = p.parent)
		{
			if (p == parent)
				return true;
		}

		return false;
	}
}
