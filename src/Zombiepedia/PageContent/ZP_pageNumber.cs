/*
 * Shows the page number, hidden on first, last and shaded pages.
 */
using System.Linq;
using UnityEngine;

public class ZP_pageNumber : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 pageNumber;

	private static readonly ZombiepediaPageContent.ContentType[] NotShowIn = new[] {
		ZombiepediaPageContent.ContentType.FirstPage, ZombiepediaPageContent.ContentType.LastPage, ZombiepediaPageContent.ContentType.Shaded
};

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		pageNumber.text = info.PageNumber.ToString();

		// The text is assigned before the hide check, so hidden labels still hold the number.
		if (NotShowIn.Contains(info.ContentType))
		{
			pageNumber.gameObject.SetActive(false);
		}
	}
}
