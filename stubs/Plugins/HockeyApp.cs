// Stand-in for the HockeyApp Unity plug-ins (HockeyAppIOS, HockeyAppAndroid): no crash reporter runs here, so no crash of a previous launch is ever reported.
using UnityEngine;

public class HockeyAppIOS : MonoBehaviour
{
	public static bool WasGameCrashed
	{
		get { return false; }
	}

	public void Init()
	{
		Debug.Log("HockeyAppIOS.Init: crash reporting is not available here");
	}
}

public static class HockeyAppAndroid
{
	public static bool WasGameCrashed
	{
		get { return false; }
	}
}
