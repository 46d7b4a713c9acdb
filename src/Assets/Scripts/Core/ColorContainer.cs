/*
 * Looks up colors by name from an inspector-configured list. When no entry matches, it falls back
 * to the default color and logs a warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorContainer : MonoBehaviour
{
	[Serializable]
	public class NamedColor
	{
		[SerializeField]
		private string name = "Unknown";
		[SerializeField]
		private Color32 color = Color.red;

		public string Name { get { return name; } }
		public Color32 Value { get { return color; } }
	}

	[SerializeField]
	private List<NamedColor> colors;
	[SerializeField]
	private Color32 defaultColor;

	public Color GetColor (string name)
	{
		Color res = defaultColor;
		bool found = false;
		if (colors != null)
			foreach (var c in colors)
				if (c.Name == name) {
					res = c.Value; 
					found = true;
					break;
				}

		if (!found)
			Debug.LogWarning ("Color not found: " + name);
		
		return res;
	}
}
