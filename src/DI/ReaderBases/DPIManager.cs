/*
 * Resolves the screen DPI for the game and lets a scene instance override it in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DpiManager : MonoBehaviour
{
	public const float BaseDPI = 326;

	[HideInInspector]
	[SerializeField]
	private int editorDPIOverride = 0;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// The order is a nonzero editor override, then Screen.dpi, then a platform default when Unity
	/// reports 0: 163 on Android and iOS, 96 elsewhere.
	/// </summary>
	public static float DPI
	{
		get
		{
			float result = 0;

			if (Application.isEditor && Instance != null)
			{
				result = Instance.EditorDPIOverride;
			}

			if (result == 0)
			{
				result = Screen.dpi;
				if (result == 0)
				{
					switch (Application.platform)
					{
						case RuntimePlatform.Android:
						case RuntimePlatform.IPhonePlayer:
							result = 163;
							break;

						default:
							result = 96;
							break;
					}
				}
			}

			return result;
		}
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null while no manager is alive.
	/// </summary>
	public static DpiManager Instance { get; private set; }

	public int EditorDPIOverride
	{
		get { return editorDPIOverride; }
		set
		{
			if (value == editorDPIOverride) return;

			editorDPIOverride = value;
		}
	}
}
