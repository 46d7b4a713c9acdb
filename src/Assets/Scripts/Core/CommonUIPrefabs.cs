/*
 * A ScriptableObject that exposes two UI prefabs through a static Instance. Instance stays null
 * until Init runs, and each later Init replaces it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonUIPrefabs : ScriptableObject
{
	[SerializeField]
	private RectTransform empty;
	[SerializeField]
	private Image image;

	public static CommonUIPrefabs Instance { get; private set; }
	public RectTransform Empty { get { return empty; } }
	public Image Image { get { return image; } }

	public void Init ()
	{
		Instance = this;
	}
}
