/*
 * Keeps the frame rate raised while the user presses, drags or a scroll view still moves, and
 * lowers it once all three stop. Pointer and drag events push a high-fps request under a
 * per-instance sender name. Release, end of drag and each Update pop it once NeedPopFps holds.
 * didPushFps keeps pushes and pops paired, and disabling or destroying pops any outstanding
 * request. Subclasses supply the velocity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ScrollWatchDogAbstract : MonoBehaviour
{
	private static int idGenerator = 0;

	private PointerEvents scrollViewPointerEvents;
	private DragEvents scrollViewDragEvents;
	private bool isPointerDown;
	private bool isDragging;
	private bool didPushFps;
	private string fpsSender;

	#region Abstract Methods
	protected abstract Vector2 GetScrollVelocity();
	#endregion

	#region Unity Methods
	protected virtual void Awake()
	{
		// The counter is shared by all subclasses, so the third instance created overall, if its
		// type is named Foo, gets sender Foo3.
		fpsSender = $"{GetType().Name}{++idGenerator}";
		scrollViewPointerEvents = GetComponent<PointerEvents>() ?? gameObject.AddComponent<PointerEvents>();
		scrollViewPointerEvents.PointerDown.AddListener(OnPointerDown);
		scrollViewPointerEvents.PointerUp.AddListener(OnPointerUp);
		scrollViewDragEvents = GetComponent<DragEvents>() ?? gameObject.AddComponent<DragEvents>();
		scrollViewDragEvents.BeginDrag.AddListener(OnScrollViewBeginDrag);
		scrollViewDragEvents.EndDrag.AddListener(OnScrollViewEndDrag);
	}

	void OnPointerDown(PointerEventData data)
	{
		isPointerDown = true;
		PushFps();
	}

	void OnPointerUp(PointerEventData data)
	{
		isPointerDown = false;
		
		if (NeedPopFps()) PopFps();
	}

	void OnScrollViewBeginDrag(PointerEventData eventData)
	{
		PushFps();

		isDragging = true;
	}

	void OnScrollViewEndDrag(PointerEventData eventData)
	{
		isDragging = false;

		if (NeedPopFps()) PopFps();
	}

	void OnDisable()
	{
		PopFps();
	}

	void OnDestroy()
	{
		PopFps();
	}

	void Update()
	{
		// Release can come while the view still coasts, so the pop is retried every frame until
		// the velocity is exactly zero.
		if (didPushFps && NeedPopFps())
		{
			FpsManager.Instance.PopFps(fpsSender);
			didPushFps = false;
		}
	}
	#endregion

	#region Private Methods
	bool NeedPopFps()
	{
		return !isPointerDown && !isDragging && GetScrollVelocity() == new Vector2(0, 0);
	}

	void PushFps()
	{
		if (!didPushFps)
		{
			FpsManager.Instance.PushHighFps(fpsSender);
			didPushFps = true;
		}
	}

	void PopFps()
	{
		if (didPushFps)
		{
			FpsManager.Instance.PopFps(fpsSender);
			didPushFps = false;
		}
	}
	#endregion
}
