using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Quick turning of several pages at once (a bookmark of the Zombiepedia): the pages run over the book,
/// then the book opens on the asked page.
/// </summary>
public class ZombiepediaFastPagesFlip : MonoBehaviour
{
	[SerializeField]
	private float pageFlipTime = 0.15f;

	public void Init(ZombiepediaMenu menu, Action onFinished, int pages, int direction, int destinationPage)
	{
		StartCoroutine(CoFlip(menu, onFinished, pages, direction, destinationPage));
	}

	private IEnumerator CoFlip(ZombiepediaMenu menu, Action onFinished, int pages, int direction, int destinationPage)
	{
		// forward: the right page turns to the left
		var grabbed = direction > 0 ? ZombiepediaMenu.PageSideType.Right : ZombiepediaMenu.PageSideType.Left;
		var other = direction > 0 ? ZombiepediaMenu.PageSideType.Left : ZombiepediaMenu.PageSideType.Right;
		var front = CreatePage(menu, grabbed, ZombiepediaMenu.PagePositionType.Front);
		var reverse = CreatePage(menu, other, ZombiepediaMenu.PagePositionType.Invisible);

		// blank sheets of the book run over it
		var texture = menu.PageTextures[direction > 0 ? 3 : 2];
		front.SetTexture(texture);
		reverse.SetTexture(texture);

		float from = direction > 0 ? 1f : -1f;
		for (int i = 0; i < pages; i++)
		{
			SoundManager.Instance.PlayZombiepediaPageFlip(true);

			float time = 0f;
			while (time < pageFlipTime)
			{
				time += Time.deltaTime;
				float value = Mathf.Lerp(from, -from, time / pageFlipTime);
				front.SetRotateValue(value, grabbed, true);
				reverse.SetRotateValue(value, grabbed, true);
				yield return null;
			}
		}

		menu.FlipToPage(destinationPage);
		onFinished();
		Destroy(gameObject);
	}

	private ZombiepediaPageGraphics CreatePage(ZombiepediaMenu menu, ZombiepediaMenu.PageSideType side, ZombiepediaMenu.PagePositionType position)
	{
		RectTransform empty = Instantiate(CommonUIPrefabs.Instance.Empty, transform, false);
		empty.name = "FastFlipPage_" + side;
		empty.gameObject.AddComponent<CanvasRenderer>();

		var page = empty.gameObject.AddComponent<ZombiepediaPageGraphics>();
		page.Init(menu, side, position);
		empty.gameObject.SetActive(true);
		return page;
	}
}
