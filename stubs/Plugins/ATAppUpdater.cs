// Stand-in for the ATAppUpdater plug-in (asks the App Store whether a newer version exists and offers the update): no App Store here, so no update is ever offered; the call logs.
using UnityEngine;

namespace Plugins
{
	public static class ATAppUpdater
	{
		public static void CheckVersion(string locale, string updateString, string cancelString, string updateMessage, string updateTitle)
		{
			Debug.Log("ATAppUpdater.CheckVersion locale=" + locale + ": no App Store here, no update offered");
		}
	}
}
