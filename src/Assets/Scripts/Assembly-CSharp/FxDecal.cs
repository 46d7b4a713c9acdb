/*
 * Shows a sprite decal for a set time, then fades it out and destroys its GameObject. Init stores
 * the timings, places the sprite at the given Z offset and starts the CoMain coroutine, which
 * waits durationVisible seconds of game time, tweens the alpha to zero over durationHiding and
 * then destroys the object. AoeSubscribe reads both timings from the area-effect template and
 * calls Init with the sprite already on the renderer.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxDecal : MonoBehaviour, IAoeEffectSubscriber
{
	[SerializeField]
	private SpriteRenderer spriteRenderer;

	private float durationVisible;

	private float durationHiding;

	public Vector3 Scale
	{
		get
		{
			return spriteRenderer.transform.localScale;
		}
		set
		{
			spriteRenderer.transform.localScale = value;
		}
	}

	public SpriteRenderer SpriteRenderer => spriteRenderer;

	public void Init(Sprite sprite, float durationVisible, float durationHiding, float offsetZ = 0f)
	{
		spriteRenderer.sprite = sprite;
		this.durationVisible = durationVisible;
		this.durationHiding = durationHiding;
		Vector3 localPosition = spriteRenderer.transform.localPosition;
		localPosition.z = offsetZ;
		spriteRenderer.transform.localPosition = localPosition;
		StartCoroutine(CoMain());
	}

	private IEnumerator CoMain()
	{
		// Uses Time.time, so the wait follows scaled game time.
		float endTime = Time.time + durationVisible;
		while (Time.time < endTime)
		{
			yield return null;
		}
		Tweener t = DOTween.ToAlpha(() => spriteRenderer.color, delegate(Color c)
		{
			spriteRenderer.color = c;
		}, 0f, durationHiding);
		yield return t.WaitForCompletion();
		UnityEngine.Object.Destroy(gameObject);
	}

	public void AoeSubscribe(AoeObject aoe)
	{
		TimeSpan timeSpan;
		// A missing option falls back to TimeSpan.Zero; with both at zero the decal is destroyed
		// almost at once.
		aoe.Template.Options.TryGetOption<TimeSpan>(Aoe.TemplateOption.VisualLifeTime, out timeSpan, TimeSpan.Zero, true);
		TimeSpan timeSpan2;
		aoe.Template.Options.TryGetOption<TimeSpan>(Aoe.TemplateOption.VisualFadeTime, out timeSpan2, TimeSpan.Zero, true);
		Init(SpriteRenderer.sprite, (float)timeSpan.TotalSeconds, (float)timeSpan2.TotalSeconds);
	}
}
