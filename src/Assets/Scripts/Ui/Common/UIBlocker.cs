/*
 * Shows a blocking overlay with settable text, moving it above its siblings while blocking.
 */
using UnityEngine;

public class UIBlocker : MonoBehaviour 
{
	[SerializeField]
	private TextV2 text;

	public string Text
	{
		set
		{
			text.text = value;
		}
	}

	public void SetBlocked(bool isBlocked)
	{
		gameObject.SetActive(isBlocked);
		if(isBlocked)
			transform.SetAsLastSibling();

	}
}
