// Stand-in for Fabric Answers (Crashlytics analytics): custom events are printed through
// UnityEngine.Debug.Log instead of being sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Answers
{
	public static class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			string attributes = customAttributes == null ? "" : " " + string.Join(", ", customAttributes.Select(pair => pair.Key + "=" + pair.Value));
			Debug.Log("Answers: " + eventName + attributes);
		}
	}
}
