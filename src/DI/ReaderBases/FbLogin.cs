/*
 * Singleton that holds the Facebook login state and tells listeners about changes through
 * SessionStateChanged; the token and user properties return empty strings.
 */
using System;
using System.Collections.Generic;

public class FbLogin
{
	private static FbLogin instance = new FbLogin();

	public const string ProviderName = "graph.facebook.com";

	private LoginState state = LoginState.LoggedOut;

	/// <summary>
	/// Starts with a no-op handler so the event can be raised without a null check.
	/// </summary>
	public event Action<LoginState> SessionStateChanged = (a) => { };

	public FbLogin()
	{
	}

	public static FbLogin Instance
	{
		get
		{
			return instance;
		}
	}

	public string AccessToken
	{
		get
		{
			return string.Empty;
		}
	}

	public string UserId
	{
		get
		{
			return string.Empty;
		}
	}

	public string UserName
	{
		get
		{
			return string.Empty;
		}
	}

	public LoginState State
	{
		get
		{
			return state;
		}
		// Setting the same state does nothing. A change is logged, stored and then raised, so
		// handlers already see the new State.
		private set
		{
			if (state == value) return;
			
			UnityEngine.Debug.Log("FbLogin.SessionStateChanged " + value + (value == LoginState.LoggedIn ? " userId " + UserId : string.Empty));

			state = value;

			SessionStateChanged(value);
		}
	}

	public void Init()
	{
	}

	public void LoginWithReadPermissions(IEnumerable<string> permissions)
	{
	}

	public void Logout()
	{
	}

	public enum LoginState
	{
		LoggedOut,
		LoggingIn,
		LoggedIn
	}

	public enum Mode
	{
		Test,
		Production
	}
}
