/*
 * Draws the ruled lines on a page, but hides itself on first-page and shaded content.
 */
using UnityEngine;

public class ZP_linesElement : ZombiepediaPageElement
{
	[SerializeField]
	private ZP_horizontalLines lines;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		if (info.ContentType == ZombiepediaPageContent.ContentType.FirstPage || info.ContentType == ZombiepediaPageContent.ContentType.Shaded)
		{
			gameObject.SetActive(false);
			return;
		}

		lines.Draw();
	}
}
