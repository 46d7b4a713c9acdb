// Stand-in for the Helpshift Unity SDK (Helpshift.HelpshiftSdk): the support service is not rebuilt, every call just logs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static readonly HelpshiftSdk instance = new HelpshiftSdk();

		private HelpshiftSdk()
		{
		}

		public static HelpshiftSdk getInstance()
		{
			return instance;
		}

		public void install(string apiKey, string domainName, string appId)
		{
			Debug.Log("HelpshiftSdk.install domain=" + domainName);
		}

		public void setNameAndEmail(string userName, string email)
		{
			Debug.Log("HelpshiftSdk.setNameAndEmail " + userName + " " + email);
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			// Only the config map's keys reach the log, not their values; the Helpshift SDK itself
			// opens its FAQ screen.
			Debug.Log("HelpshiftSdk.showFAQs " + Describe(configMap));
		}

		public void showConversation(Dictionary<string, object> configMap)
		{
			Debug.Log("HelpshiftSdk.showConversation " + Describe(configMap));
		}

		private static string Describe(Dictionary<string, object> configMap)
		{
			return configMap == null ? string.Empty : string.Join(", ", configMap.Keys.ToArray());
		}
	}
}
