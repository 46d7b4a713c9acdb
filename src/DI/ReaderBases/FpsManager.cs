/*
 * Sets Application.targetFrameRate from a stack of requests, one per sender, and from the app's
 * background state. Init must run first: it sets the rates, subscribes to the game's pause and
 * resume events and pushes a base request of 30 fps. In the foreground the last request pushed
 * sets the rate, and the background rate applies while paused.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FpsManager
{
	private static FpsManager instance = new FpsManager();

	private List<FpsRequest> requests = new List<FpsRequest>();

	private int backgroundFPS, highFPS;

	private BackgroundState backgroundState = BackgroundState.InForeground;

	private Game game;

	private Coroutine coSetNormalFPS;

	private struct FpsRequest
	{
		public string Sender;
		public int Fps;

		public FpsRequest(string sender, int fps)
		{
			Sender = sender;
			Fps = fps;
		}

		public override string ToString()
		{
			return Sender + "@" + Fps;
		}
	}

	private FpsManager()
	{
	}

	public static FpsManager Instance
	{
		get
		{
			return instance;
		}
	}

	public int HighFPS
	{
		get
		{
			return highFPS;
		}
	}

	public void Init(Game game)
	{
		// In the editor -1 leaves the rate to the platform default.
		highFPS = Application.isEditor ? -1 : 60;
		backgroundFPS = Application.isEditor ? 20 : 5;

		this.game = game;

		game.ApplicationPaused += OnApplicationPaused;
		game.ApplicationResumed += OnApplicationResumed;

		PushFps(GetType().Name, 30);
	}

	void OnApplicationPaused()
	{
		if (coSetNormalFPS != null)
		{
			game.StopCoroutine(coSetNormalFPS);
			coSetNormalFPS = null;
		}

		backgroundState = BackgroundState.InBackground;
		UpdateFps();
	}

	void OnApplicationResumed()
	{
		// On resume the app spends one frame in GoingToForeground, still at the background rate,
		// before it switches; a pause in between stops this coroutine.
		coSetNormalFPS = game.StartCoroutine(CoSetForegroundFPS());
	}

	IEnumerator CoSetForegroundFPS()
	{
		backgroundState = BackgroundState.GoingToForeground;

		yield return null;

		backgroundState = BackgroundState.InForeground;
		UpdateFps();

		coSetNormalFPS = null;
	}

	public void PushHighFps(string sender)
	{
		PushFps(sender, highFPS);
	}

	public void PushFps(string sender, int fps)
	{
		// A sender that already has a request is ignored, so its first fps stays.
		if (requests.FindIndex(r => r.Sender.Equals(sender)) != -1)
		{
			return;
		}

		requests.Add(new FpsRequest(sender, fps));
		UpdateFps();
	}

	public void PopFps(string sender)
	{
		// Removes the sender wherever it sits. With base 30, then A at 60, then B at 30, popping A
		// keeps 30 because B is still last.
		requests.RemoveAll(r => r.Sender.Equals(sender));

		UpdateFps();
	}

	string RequestsToString()
	{
		return string.Join(" ", requests.Select(r => r.ToString()).ToArray());
	}

	void UpdateFps()
	{
		switch (backgroundState)
		{
			case BackgroundState.InBackground:
			case BackgroundState.GoingToForeground:
				Application.targetFrameRate = backgroundFPS;
				break;

			case BackgroundState.InForeground:
				Application.targetFrameRate = requests[requests.Count - 1].Fps;
				break;
		}
	}

	public void DebugOverrideHighFPS(int fps)
	{
		highFPS = fps;
	}

	public enum BackgroundState {
		InBackground,
		GoingToForeground,
		InForeground
	}

}
