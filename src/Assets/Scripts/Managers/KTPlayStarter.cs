/*
 * One frame after it starts, finishes KTPlayManager initialization and then, if Init asked for it,
 * opens the login UI.
 */
using System.Collections;
using UnityEngine;

public class KTPlayStarter : MonoBehaviour
{
	private bool showLoginUIAfterInitialization;

	public KTPlayStarter() { }

	/// <summary>
	/// Call this before Start runs, or the login UI flag stays false.
	/// </summary>
	public void Init(bool showLoginUIAfterInitialization)
	{
		KTPlayManager.Log("KTPlayStarter.Init showLoginFormAfterInitialization = " + showLoginUIAfterInitialization);

		this.showLoginUIAfterInitialization = showLoginUIAfterInitialization;
	}

	private void Start()
	{
		KTPlayManager.Log("KTPlayStarter.Start()");
		StartCoroutine(WaitOneFrame());
	}

	private IEnumerator WaitOneFrame()
	{
		// Completion waits until the next frame.
		yield return null;
		CompleteInitialization();
	}

	private void CompleteInitialization()
	{
		KTPlayManager.Log("KTPlayStarter. CompleteInitialization()");
		KTPlayManager.Instance.CompleteInitialization();
		if( showLoginUIAfterInitialization)
		{
			KTPlayManager.Instance.ShowLoginUIAfterInitialization();
		}
	}
}
