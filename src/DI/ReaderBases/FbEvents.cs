/*
 * Singleton front for Facebook app events; Init, ActivateApp and LogEvent have empty bodies, so
 * calls to them have no effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class FbEvents
{
	private static FbEvents instance = new FbEvents();

	bool isConfigLoaded;
	bool isFbInitComplete;
	bool isFullInitComplete;

	public FbEvents()
	{
	}

	public static FbEvents Instance
	{
		get
		{
			return instance;
		}
	}

	public void Init()
	{
	}

	public void ActivateApp()
	{
	}

	public void LogEvent(string name, Dictionary<string, object> parameters)
	{
	}
}
