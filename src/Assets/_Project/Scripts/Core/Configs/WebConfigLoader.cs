/*
 * Loads the game configuration and hands it to every registered reader, using a chain of
 * fallbacks. ApplyConfig starts the CoMain coroutine, which tries the online config first, either
 * the primary one or the AB-testing one. If that fails, it tries a backup file in persistent
 * storage, and then the bundled default. Each source is turned into a ConfigRetriever, and
 * ApplyRetrievedConfig clears and refills the readers from its dictionary. A successful online
 * apply is saved as a backup for later runs. GetProgress reports download progress from the
 * retriever stored in shared fields while a download runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using WebConfig;
using Crypt;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

public class WebConfigLoader
{
	/// <summary>
	/// An environment variable overrides the built-in development address. This source is used only
	/// when IsUsingCryptedConfig is false.
	/// </summary>
	private static readonly string ConfigUrlUncrypted = Environment.GetEnvironmentVariable("GAME_WEBCONFIG_DEV_URL") ?? "http://testcfg.example:8080/dat";
	/// <summary>
	/// The {0} placeholder is filled with Game.ApplicationVersionShort in
	/// CreatePrimaryWebRetriever.
	/// </summary>
	private static readonly string ConfigUrlCrypted = Environment.GetEnvironmentVariable("GAME_WEBCONFIG_URL") ?? "http://config.example/DAZW/Android/{0}.cfg";

	/// <summary>
	/// No byte order mark is written, and the second argument makes encoding throw on invalid
	/// characters rather than replacing them.
	/// </summary>
	private static readonly UTF8Encoding UTF8NoBOM = new UTF8Encoding ( false, true );

	/// <summary>
	/// Passed to CryptStream when the production-format copy of a development config is written.
	/// </summary>
	public const uint XorKey = 60689136;

	/// <summary>
	/// The AB-testing retriever does not use these two timeouts; it sets its own 10 seconds.
	/// </summary>
	private static readonly TimeSpan ConfigTimeoutUncrypted = TimeSpan.FromSeconds(40);
	private static readonly TimeSpan ConfigTimeoutCrypted = TimeSpan.FromSeconds(10);

	private CommonReader[] readers;

	private static WebConfigLoader instance = new WebConfigLoader ();

	private WebConfigLoader ()
	{
		// The order matters: ApplyRetrievedConfig clears, loads and post-processes the readers in
		// this array order.
		readers = new CommonReader[] {
			MissionsStorage.Instance,
			UnitsManager.Instance,
			BattleParams.Instance,
			WebConfigParams.Instance,
			ItemStorage.Instance,
			RankStorage.Instance,
			UnitUpgradeManager.Instance,
			BattleItemUpgradeManager.Instance,
			Shop.Instance,
			TipsManager.Instance,
			CarPartsManager.Instance,
			SellerManager.Instance,
			SetManager.Instance,
			XRayManager.Instance,
			BuffManager.Instance,
			BusCharacteristicsStorage.Instance,
			SellerLimits.Instance,
			TimeBoxes.Instance,
			OffersManager.Instance,
			TilesStorage.Instance,
			WeeklyEventsManager.Instance,
			PVPManager.Instance
		};
	}

	public static WebConfigLoader Instance { get { return instance; } }

	/// <summary>
	/// Backup names include the app version, so a backup saved by another version is not found and
	/// is reported as NotFound.
	/// </summary>
	string BackupConfigFileUncrypted { get { return string.Format ( "primarydata.{0}.json", Game.ApplicationVersionShort ); } }
	string BackupConfigFileCrypted { get { return string.Format ( "primarydata.{0}.cfg", Game.ApplicationVersionShort ); } }
	/// <summary>
	/// The AB backup name also carries the AB config name.
	/// </summary>
	string BackupConfigFileABTesting { get { return string.Format ( "primarydata.{0}({1}).cfg", Game.ApplicationVersionShort, WebConfigABTest.Instance.ConfigName ); } }

	public enum LoadOperation { None, InProgress, Success, Failed }

	public delegate void ConfigApplyingFinishedDelegate ( bool isSuccess );
	/// <summary>
	/// Non-null only while CoRetrieveOnlineConfig waits for a download, which lets GetProgress read
	/// live progress.
	/// </summary>
	private ConfigRetriever activeRetrieverWithProgress;
	/// <summary>
	/// Limits the failure alert to once for the lifetime of this loader.
	/// </summary>
	private bool didShowAlert;
	private float maxProgress;
	LoadOperation configApplyStatus;


	bool IsUsingCryptedConfig ()
	{
		return Game.IsProduction || Settings.Instance.LocalSave.UseProductionConfig;
	}

	public void ApplyConfig ( ConfigApplyingFinishedDelegate onConfigApplyingFinished )
	{
		// Calls made while a run is in progress, or after a success, are ignored and their
		// callback is never invoked. After Failed, a new call starts a new run.
		if ( configApplyStatus == LoadOperation.InProgress || configApplyStatus == LoadOperation.Success )
		{
			return;
		}

		configApplyStatus = LoadOperation.InProgress;
		maxProgress = 0;

		Game.Instance.StartCoroutine( CoMain ( onConfigApplyingFinished ) );
	}

	IEnumerator CoMain ( ConfigApplyingFinishedDelegate onConfigApplyingFinished )
	{
		var didApply = false;
		// In development mode, the bundled default is applied first as a check, even when AB
		// testing is active. A failure is only logged, and any later successful apply clears and
		// replaces these values.
		if ( !IsUsingCryptedConfig() && !ReadAndApplyDefaultConfig ( true ) )
		{
			Debug.LogWarning ( "Default config check failed. Ensure that 'Assets/Resources/primarydata.json' file is up to date!" );
		}

		IEnumerator e;
		if ( WebConfigABTest.Instance.IsABTestingActive )
		{
			e = CoRetrieveAndApplyABConfig ( b => didApply = b );
			// Stepping the inner iterator by hand and yielding each value runs the nested routine
			// inside this same coroutine.
			while ( e.MoveNext () )
			{
				yield return e.Current;
			}
		}
		else
		{
			e = CoRetrieveAndApplyPrimaryOnlineConfig ( b => didApply = b );
			while ( e.MoveNext () )
			{
				yield return e.Current;
			}
			// After the primary config is applied, the AB config address may be requested. If AB
			// testing then turns on, didApply is reset. If the AB config then fails, the fallbacks
			// below run even though the primary config was applied.
			if ( didApply && WebConfigABTest.Instance.NeedRequestABConfigUrl )
			{
				e = WebConfigABTest.Instance.CoRequestABTestingConfigUrl ();
				while ( e.MoveNext () )
				{
					yield return e.Current;
				}
				if ( WebConfigABTest.Instance.IsABTestingActive )
				{
					didApply = false;
					e = CoRetrieveAndApplyABConfig ( b => didApply = b );
					while ( e.MoveNext () )
					{
						yield return e.Current;
					}
				}
			}
		}

		// The backup chosen follows the AB state at this point, which may have been switched on
		// just above.
		if ( !didApply && ReadAndApplyBackupConfig ( WebConfigABTest.Instance.IsABTestingActive ) )
		{
			Debug.LogFormat ( "Applied BACKUP {0}config", WebConfigABTest.Instance.IsABTestingActive ? "AB testing " : string.Empty );
			didApply = true;
		}

		// This step succeeds only in development mode and only when AB testing is inactive,
		// because ReadAndApplyDefaultConfig rejects both other cases.
		if ( !didApply && ReadAndApplyDefaultConfig ( false ) )
		{
			Debug.Log ( "Applied DEFAULT config" );
			didApply = true;
		}

		// One more frame passes before the final status is set and the callback runs.
		yield return null;

		configApplyStatus = didApply ? LoadOperation.Success : LoadOperation.Failed;
		onConfigApplyingFinished ( didApply );
	}

	IEnumerator CoRetrieveAndApplyPrimaryOnlineConfig ( Action<bool> onComplete )
	{
		var isOnlineConfigRetrieved = false;
		ConfigRetriever onlineRetriever = null;
		var e = CoRetrieveOnlineConfig ( false, ( b, r ) =>
		{
			isOnlineConfigRetrieved = b;
			onlineRetriever = r;
		} );
		while ( e.MoveNext () )
		{
			yield return e.Current;
		}

		if ( !isOnlineConfigRetrieved )
		{
			Debug.LogWarning ( "Failed to retrieve online config" );
			onComplete ( false );
			yield break;
		}

		if ( ApplyRetrievedConfig ( onlineRetriever ) )
		{
			Debug.Log ( "Applied ONLINE config" );
			// The backup is written only after a successful apply, so a config that fails to parse
			// never overwrites the last good backup.
			MakeBackup ( onlineRetriever, false );
			onComplete ( true );
		}
		else
		{
			Debug.Log ( "Failed to apply online config" );
			onComplete ( false );
		}
	}

	IEnumerator CoRetrieveAndApplyABConfig ( Action<bool> onComplete )
	{
		var isABConfigRetrieved = false;
		ConfigRetriever retriever = null;
		var e = CoRetrieveOnlineConfig ( true, ( b, r ) =>
		{
			isABConfigRetrieved = b;
			retriever = r;
		} );
		while ( e.MoveNext () )
		{
			yield return e.Current;
		}

		if ( !isABConfigRetrieved )
		{
			Debug.LogWarning ( "Failed to retrieve AB testing config" );
			onComplete ( false );
			yield break;
		}

		if ( ApplyRetrievedConfig ( retriever ) )
		{
			Debug.Log ( "Applied AB testing config" );
			MakeBackup ( retriever, true );
			onComplete ( true );
		}
		else
		{
			Debug.Log ( "Failed to apply AB testing config" );
			onComplete ( false );
		}
	}

	IEnumerator CoRetrieveOnlineConfig ( bool isABTesting, Action<bool, ConfigRetriever> onComplete )
	{
		// Reporting failure here lets CoMain go on to the backup and default configs.
		if ( DebugDefines.SkipWebConfigDownload )
		{
			onComplete ( false, null );
			yield break;
		}

		var primaryRetriever = isABTesting ? CreateABTestingWebRetriever () : CreatePrimaryWebRetriever ();

		activeRetrieverWithProgress = primaryRetriever;
		// Reset for each download, so a new retriever's progress starts again from zero.
		maxProgress = 0;
		var isCompleted = false;
		var retrieveResult = ConfigRetriever.RetrieveResult.Failed;
		primaryRetriever.Retrieve ( r =>
			{
				isCompleted = true;
				retrieveResult = r;
			} );

		// Polled once per frame until the retriever's callback sets the flag.
		while ( !isCompleted )
		{
			yield return null;
		}

		switch ( retrieveResult )
		{
			case ConfigRetriever.RetrieveResult.Failed:
				// Not shown on App Store builds. Elsewhere it is shown at most once, and the
				// coroutine waits until OK is pressed before continuing.
				if ( !Game.IsAppStore && !didShowAlert )
				{
					var clicked = false;
					didShowAlert = true;

					NativeAlert.Instance.OKClicked += () => clicked = true;
					NativeAlert.Instance.Show ( "#Failed to retrieve online config" );
					while ( !clicked )
					{
						yield return null;
					}
				}
				break;
		}

		// Cleared so that GetProgress keeps returning the last peak value instead of reading a
		// finished retriever.
		activeRetrieverWithProgress = null;

		// The retriever is passed even on failure; callers use it only when the first argument is
		// true.
		onComplete ( retrieveResult == ConfigRetriever.RetrieveResult.Success, primaryRetriever );
	}

	ConfigRetriever CreatePrimaryWebRetriever ()
	{
		string url;
		TimeSpan timeout;
		bool isCrypted;
		if ( IsUsingCryptedConfig () )
		{
			url = String.Format ( WebConfigLoader.ConfigUrlCrypted, Game.ApplicationVersionShort );
			timeout = ConfigTimeoutCrypted;
			isCrypted = true;
		}
		else
		{
			url = WebConfigLoader.ConfigUrlUncrypted;
			timeout = ConfigTimeoutUncrypted;
			isCrypted = false;
		}
		return ConfigRetriever.Create ( Options.FromWebUrl ( url, timeout, isCrypted ) );
	}

	ConfigRetriever CreateABTestingWebRetriever ()
	{
		var url = WebConfigABTest.Instance.Url;
		var timeout = TimeSpan.FromSeconds ( 10 );
		// AB configs are always treated as crypted, with a fixed 10-second timeout.
		var isCrypted = true;
		return ConfigRetriever.Create ( Options.FromWebUrl ( url, timeout, isCrypted ) );
	}

	/// <summary>
	/// Returns 1 once the config has been applied. Otherwise it returns the highest value seen for
	/// the current download: if the retriever reports 0.6 and then 0.5, it returns 0.6 both times.
	/// </summary>
	public float GetProgress ()
	{
		if ( configApplyStatus == LoadOperation.Success )
		{
			return 1;
		}
		else if ( activeRetrieverWithProgress != null )
		{
			return maxProgress = Math.Max ( activeRetrieverWithProgress.Progress, maxProgress );
		}

		return maxProgress;
	}

	bool ReadAndApplyBackupConfig ( bool isABTestingActive )
	{
		bool isCryptedFile;
		string fileName;
		if ( isABTestingActive )
		{
			isCryptedFile = true;
			fileName = BackupConfigFileABTesting;
		}
		else
		{
			isCryptedFile = IsUsingCryptedConfig ();
			fileName = isCryptedFile ? BackupConfigFileCrypted : BackupConfigFileUncrypted;
		}
		var backupPath = Path.Combine ( Application.persistentDataPath, fileName );
		var retriever = ConfigRetriever.Create ( WebConfig.Options.FromFilePath ( backupPath, isCryptedFile ) );
		var retrieveResult = ConfigRetriever.RetrieveResult.Failed;
		// retrieveResult is read right after Retrieve returns, so only a result reported during
		// that call counts; otherwise it stays Failed.
		retriever.Retrieve ( r => retrieveResult = r );
		// NotFound is logged separately from other failures, because it means no backup exists yet
		// for this version.
		if ( retrieveResult == ConfigRetriever.RetrieveResult.NotFound )
		{
			Debug.Log ( "Backup config has not been downloaded yet for app version " + Game.ApplicationVersionShort );
			return false;
		}

		if ( retrieveResult != ConfigRetriever.RetrieveResult.Success )
		{
			Debug.LogWarning ( "Failed to retrieve backup config." );
			return false;
		}
		if ( ApplyRetrievedConfig ( retriever ) )
		{
			return true;
		}
		Debug.LogWarning ( "Failed to apply backup config." );
		return false;
	}

	bool ReadAndApplyDefaultConfig ( bool ignoreABTesting )
	{
		// Only the uncrypted JSON is bundled as a default, so crypted mode has no default to fall
		// back on.
		if ( IsUsingCryptedConfig () )
		{
			Debug.Log ( "There is no default crypted config." );
			return false;
		}
		if ( !ignoreABTesting && WebConfigABTest.Instance.IsABTestingActive )
		{
			Debug.Log ( "Not using default config when AB testing." );
			return false;
		}
		// "primarydata" is the bundled asset that the warning in CoMain refers to.
		var retriever = ConfigRetriever.Create ( WebConfig.Options.FromAssetPath ( "primarydata" ) );
		var retrieveResult = ConfigRetriever.RetrieveResult.Failed;
		retriever.Retrieve ( r => retrieveResult = r );
		if ( retrieveResult != ConfigRetriever.RetrieveResult.Success )
		{
			Debug.LogWarning ( "Failed to retrieve default config." );
			return false;
		}
		if ( ApplyRetrievedConfig ( retriever ) )
		{
			return true;
		}
		Debug.LogWarning ( "Failed to apply default config." );
		return false;
	}

	/// <summary>
	/// Works in three phases: clear every reader, load each reader, then post-process. It returns
	/// false without touching any reader when the retriever has no dictionary. Any exception or
	/// rejected key returns false at once and leaves the readers partly loaded.
	/// </summary>
	bool ApplyRetrievedConfig ( ConfigRetriever retriever )
	{
		var loadedConfig = retriever.Dictionary;
		if ( loadedConfig == null )
		{
			return false;
		}

		// All readers are cleared before any loading, so no items from a previous config remain.
		foreach ( var r in readers )
		{
			r.ClearLoadedItems ();
		}

		var succeededReaders = new List<CommonReader> ();
		var handledReaders = new List<CommonReader> ();
		foreach ( var reader in readers )
		{
			try
			{
				// A false result means the reader wants each key passed to it one at a time in the
				// next loop. Only readers that return true receive PostLoadItems.
				if ( !reader.LoadItems ( loadedConfig ) )
				{
					handledReaders.Add ( reader );
				}
				else
				{
					succeededReaders.Add ( reader );
				}
			}
			catch ( Exception exception )
			{
				Debug.LogWarning ( "ParseConfigFromJson, reader.LoadItems exception: " + exception );
				return false;
			}
		}

		foreach ( var item in loadedConfig )
		{
			// The prefix is the key up to and including its first underscore:
			// "battleparam_moraleOn" gives "battleparam_". A key with no underscore gives an empty
			// prefix, because IndexOf returns -1 and 1 is added to it.
			var prefix = item.Key.Substring ( 0, item.Key.IndexOf ( '_' ) + 1 );
			// Keys whose prefix matches no reader in the per-key list are skipped silently.
			var reader = handledReaders.Find ( r => string.Equals ( r.ItemPrefix, prefix, StringComparison.OrdinalIgnoreCase ) );
			if ( reader != null )
			{
				var wasLoaded = false;
				try
				{
					wasLoaded = reader.LoadItem ( item.Key, item.Value );
				}
				catch ( Exception exception )
				{
					Debug.LogWarning ( "ParseConfigFromJson, reader.LoadItem exception: " + exception );
					return false;
				}
				// One key that a reader rejects fails the whole config.
				if ( !wasLoaded )
				{
					Debug.LogWarning ( "did not load " + item.Key );
					return false;
				}
			}
		}

		foreach ( var reader in succeededReaders )
		{
			try
			{
				reader.PostLoadItems ();
			}
			catch ( Exception exception )
			{
				Debug.LogWarningFormat ( "PostLoadItems exception in {0}: {1}", reader, exception );
				return false;
			}
		}

		return true;
	}

	void MakeBackup ( ConfigRetriever retriever, bool isABTestingRetriever )
	{
		// The cast assumes a web retriever; MakeBackup is only called with retrievers created by
		// CoRetrieveOnlineConfig.
		var cryptedRetriever = ( ConfigRetrieverWeb )retriever;
		if ( isABTestingRetriever )
		{
			MakeCryptedBackup ( cryptedRetriever.WWWBytes, true );
		}
		else if ( !( retriever.CurrentOptions.IsCrypted ) )
		{
			// A development JSON config is saved as readable JSON and also written out in
			// production format.
			MakeUncryptedBackup ( retriever.Json );
			EncryptAndSaveConfigForProduction ( cryptedRetriever );
		}
		else
		{
			// Crypted downloads are saved byte for byte, so ReadAndApplyBackupConfig can read them
			// back with isCrypted set to true.
			MakeCryptedBackup ( cryptedRetriever.WWWBytes );
		}
	}

	void MakeUncryptedBackup ( JObject json )
	{
		try
		{
			// FileMode.Create overwrites any earlier backup. Errors are logged and not thrown, so
			// a failed backup does not undo an applied config.
			using ( var stream = File.Open ( Path.Combine ( Application.persistentDataPath, BackupConfigFileUncrypted ), FileMode.Create ) )
			using ( TextWriter writer = new StreamWriter ( stream, UTF8NoBOM ) )
			using ( JsonWriter jwriter = new JsonTextWriter ( writer ) { Formatting = Formatting.Indented } )
			{
				json.WriteTo ( jwriter );
				jwriter.Flush ();
			}
		}
		catch ( Exception e )
		{
			Debug.LogError ( "MakeUncryptedBackup failed: " + e.Message );
		}
	}

	void MakeCryptedBackup ( byte[] cryptedBytes, bool isABTesting = false )
	{
		try
		{
			using ( var memoryStream = new MemoryStream ( cryptedBytes ) )
			using ( Stream fileStream = File.Open ( Path.Combine ( Application.persistentDataPath, isABTesting ? BackupConfigFileABTesting : BackupConfigFileCrypted ), FileMode.Create ) )
			{
				memoryStream.WriteTo ( fileStream );
			}
		}
		catch ( Exception e )
		{
			Debug.LogError ( "MakeCryptedBackup failed: " + e.Message );
		}
	}

	void EncryptAndSaveConfigForProduction ( ConfigRetrieverWeb retriever )
	{
		// Only plain JSON may be encoded here; a crypted source would be encoded a second time.
		if ( retriever.CurrentOptions.IsCrypted )
		{
			throw new InvalidOperationException ( "retriever.CurrentOptions.IsCrypted" );
		}

		try
		{
			// The file name matches the file name at the end of the crypted config address, which
			// is the version followed by ".cfg".
			var cryptedFilename = string.Format ( "{0}.cfg", Game.ApplicationVersionShort );
			using ( Stream fileStream = File.Open
				( Path.Combine ( Application.persistentDataPath, cryptedFilename ),
					FileMode.Create ) )
			{
				// Data passes from the JSON writer through UTF-8 text and gzip compression into
				// CryptStream with XorKey, and then to the file.
				using ( Stream crypt = new CryptStream ( fileStream, CryptMode.Crypt, XorKey ) )
				using ( var gzipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream ( crypt ) )
				using ( TextWriter writer = new StreamWriter ( gzipStream, UTF8NoBOM ) )
				using ( JsonWriter jwriter = new JsonTextWriter ( writer ) { Formatting = Formatting.None } )
				{
					gzipStream.IsStreamOwner = false; // Do not close fileStream
					gzipStream.SetLevel ( ICSharpCode.SharpZipLib.Zip.Compression.Deflater.BEST_COMPRESSION );
					retriever.Json.WriteTo ( jwriter );
				}

				// Length is read after the inner streams have been disposed, so it includes all of
				// the finished compressed output.
				Debug.Log ( string.Format ( "EncryptAndSaveConfigForProduction, written file {0} ({1} bytes)", cryptedFilename, fileStream.Length ) );
			}
		}
		catch ( Exception e )
		{
			Debug.LogError ( "EncryptAndSaveConfigForProduction failed: " + e.Message );
		}
	}
}
