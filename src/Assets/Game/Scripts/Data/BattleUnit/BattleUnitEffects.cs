/*
 * ScriptableObject asset, made from the Assets menu, that holds the reference to the fear and rage
 * indicator component.
 */
using UnityEngine;

[CreateAssetMenu]
public class BattleUnitEffects : ScriptableObject
{
	#pragma warning disable 649

	[SerializeField]
	private FearAndRageAnimation fearAndRageAnimation;

	#pragma warning restore 649

	public FearAndRageAnimation FearAndRageAnimation => fearAndRageAnimation;
}
