using System.Collections;
using UnityEngine;

/// <summary>
/// Off-screen camera that photographs what lies in its content holder (a Zombiepedia's page, a unit's photo)
/// into a texture, one picture at a time, at the end of the frame when the content is laid out.
/// </summary>
public class ZombiepediaCamera : MonoBehaviour
{
	[SerializeField]
	private Camera zombiepediaCamera;

	[SerializeField]
	private RectTransform contentHolder;

	private Coroutine renderCoroutine;

	public Camera Camera
	{
		get { return zombiepediaCamera; }
	}

	public RectTransform ContentHolder
	{
		get { return contentHolder; }
	}

	// a picture is asked and not taken yet
	public bool WaitRender { get; private set; }

	private void Awake()
	{
		// it takes pictures only when asked
		zombiepediaCamera.enabled = false;
	}

	public void CallDelayedRender(RenderTexture texture)
	{
		// A new request cancels the pending one, so only the latest texture gets a picture.
		if (renderCoroutine != null)
			StopCoroutine(renderCoroutine);

		WaitRender = true;
		renderCoroutine = StartCoroutine(CoRender(texture));
	}

	private IEnumerator CoRender(RenderTexture texture)
	{
		yield return new WaitForEndOfFrame();

		zombiepediaCamera.targetTexture = texture;
		zombiepediaCamera.Render();
		// Cleared after the single Render so the camera keeps no texture between pictures.
		zombiepediaCamera.targetTexture = null;

		renderCoroutine = null;
		WaitRender = false;
	}

	/// <summary>
	/// Cancels a pending picture and empties the content holder.
	/// </summary>
	public void Clean()
	{
		if (renderCoroutine != null)
		{
			StopCoroutine(renderCoroutine);
			renderCoroutine = null;
		}

		WaitRender = false;
		zombiepediaCamera.targetTexture = null;

		// Destroy is deferred to the end of the frame, so the children are still counted while the
		// loop runs.
		for (int i = contentHolder.childCount - 1; i >= 0; i--)
			Destroy(contentHolder.GetChild(i).gameObject);
	}
}
