/*
 * Coordinates loading and saving of registered ISaveable objects through a singleton. Saveables
 * register first; LoadUserData must run before SaveUserData will save anything. Loading chooses a
 * local loader (the current encrypted file, then older versioned files, then defaults) plus a
 * server loader from SyncManager, and calls CleanupBeforeOnLoad and OnLoad on each saveable.
 * Saving has each saveable write into two JSON savers; the local tree then goes to disk and the
 * server tree to SyncManager. Pausing the application triggers a local-and-server save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

using File = System.IO.File;

namespace SaveGame {

    public class SaveGameService {
        public enum SaveMode
        {
            LocalAndServer,
            OnlyLocal,
            OnlyServer
        }

        /// <summary>
        /// Starts with an empty handler, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action Loaded = () => {};
	
        /// <summary>
        /// Built on first use of the type; the constructor subscribes to Game.Instance, so the game
        /// singleton must already exist by then.
        /// </summary>
        static SaveGameService instance = new SaveGameService ();

        /// <summary>
        /// Filled lazily by LocalLoader and cleared after a local save and by Wipe, so the next
        /// read reloads from disk.
        /// </summary>
        private ILoader cachedLocalLoader;
        SaveGameJsonSaver saverLocal;
        SaveGameJsonSaver saverServer;
        /// <summary>
        /// Set by LoadUserData; SaveUserData refuses to save until it is true.
        /// </summary>
        bool didTryLoad;
        bool didCheckForFirstLaunch;
        bool isFirstLaunch;


        SaveGameService()
        {
            this.saverLocal = new SaveGameJsonSaver();
            this.saverServer = new SaveGameJsonSaver();

            Game.Instance.ApplicationPaused += this.OnApplicationPaused;
        }


        public static SaveGameService Instance { get { return instance; } }
        public bool IsLoaded { get; private set; }
        public List<ISaveable> Saveables { get; private set; }
        public bool IsServerModeSaveBlocked { get; set; }
        public Newtonsoft.Json.Linq.JObject Defaults { get; private set; }

        public ILoader LocalLoader {
            get {
                return this.cachedLocalLoader ?? (this.cachedLocalLoader = this.CreateLocalLoader());
            }
        }

        public bool IsFirstLaunch {
            get {
                return this.CheckIfFirstLaunch();
            }
        }

        static void OnPlayModeChanged()
        {
            var save = false;
            if (save)
            {
                Instance.SaveUserData("OnPlayModeChanged", SaveMode.LocalAndServer);
            }
        }


        /// <summary>
        /// Duplicates are not filtered, so registering twice means the object is saved and loaded
        /// twice.
        /// </summary>
        public void RegisterSaveable(ISaveable saveable)
        {
            if (this.Saveables == null)
            {
                this.Saveables = new List<ISaveable>();
            }
            this.Saveables.Add(saveable);
        }



        void OnApplicationPaused()
        {
            this.SaveUserData("OnApplicationPaused", SaveMode.LocalAndServer, false);
        }



        /// <summary>
        /// Checks run in this order: crashed game, server blocking, no load yet, saving disabled.
        /// With server saving blocked, LocalAndServer becomes OnlyLocal, OnlyServer is dropped, and
        /// OnlyLocal passes unchanged.
        /// </summary>
        public void SaveUserData(string reason, SaveMode mode = SaveMode.LocalAndServer, bool saveEvenIfSavingIsDisabled = false)
        {
            if (Game.Instance.IsCrashed)
            {
                Debug.LogWarning("SaveGameService.SaveUserData, skipping because game is crashed");
                return;
            }

            if (this.IsServerModeSaveBlocked)
            {
                if (mode == SaveMode.LocalAndServer)
                {
                    Debug.Log("SaveGameService.SaveUserData, changing mode from LocalAndServer to OnlyLocal");
                    mode = SaveMode.OnlyLocal;
                }
                else if (mode == SaveMode.OnlyServer)
                {
                    Debug.Log("SaveGameService.SaveUserData, ignoring mode OnlyServer");
                    return;
                }
            }

            if (!this.didTryLoad)
            {
                Debug.LogWarning("SaveGameService.SaveUserData, can not save because never tried to load");
                return;
            }

            if (!saveEvenIfSavingIsDisabled && Settings.Instance.LocalSave.IsSavingDisabled)
            {
                Debug.Log("SaveGameService.SaveUserData, DISABLED");
                return;
            }

            this.Save(this.Saveables, reason, mode);
        }


        /// <summary>
        /// Needs at least one registered saveable; with none registered, Saveables is null and the
        /// Count check throws. didTryLoad is set before loading starts, so saving is allowed even
        /// if loading later throws.
        /// </summary>
        public void LoadUserData()
        {
            if (this.Saveables.Count == 0)
            {
                throw new InvalidOperationException();
            }

            this.didTryLoad = true;

            Debug.Log("SaveGameService.Load");

            this.CheckIfFirstLaunch();

            var serverLoader = SyncManager.Instance.CreateServerProfileLoader(this.LocalLoader);

            this._Load(this.Saveables, this.LocalLoader, serverLoader);

            IsLoaded = true;
            Loaded();
        }


        /// <summary>
        /// A mode that skips a target passes the shared default saver in its place, so saveables
        /// always get two savers. With OnlyLocal, for example, the server argument is
        /// SaveGameSavers.Default and nothing reaches SyncManager.
        /// </summary>
        void Save(IEnumerable<ISaveable> saveables, string reason, SaveMode mode)
        {
            Plugins.IOSLogger.Log(string.Format("SaveGameService.Save, mode={0}, reason \"{1}\"", mode, reason));

            var saverLocal = mode != SaveMode.OnlyServer ? this.saverLocal : SaveGameSavers.Default;
            var saverServer = mode != SaveMode.OnlyLocal ? this.saverServer : SaveGameSavers.Default;

            foreach (var saveable in saveables)
            {
                saveable.OnSave(saverLocal, saverServer);
            }

            if (mode != SaveMode.OnlyServer)
            {
                // Dropping the cached loader makes the next LocalLoader read the file that is
                // about to be written.
                this.cachedLocalLoader = null;

                this.saverLocal.SaveToStorage();
            }

            if (mode != SaveMode.OnlyLocal)
            {
                SyncManager.Instance.SaveToDataset(this.saverServer.JsonObject);

                // The local saver clears itself inside SaveToStorage; the server tree has to be
                // emptied here.
                this.saverServer.JsonObject.RemoveAll();
            }
        }

        /// <summary>
        /// Marks the game as not a first launch but does not set IsLoaded or didTryLoad.
        /// </summary>
        public void LoadWithCustomServerLoader(IEnumerable<ISaveable> saveables, ILoader serverLoader)
        {
            Debug.Log("SaveGameService.LoadWithCustomServerLoader");

            this.isFirstLaunch = false;

            this._Load(saveables, this.LocalLoader, serverLoader);

            Loaded();
        }

        void _Load(IEnumerable<ISaveable> saveables, ILoader localLoader, ILoader serverLoader)
        {
            if (localLoader == null)
            {
                Debug.Log("SaveGameService._Load, no savegame to load, using default loader");
                localLoader = new SaveGameDefaultLoader();
            }
            if (serverLoader == null)
            {
                Debug.Log("SaveGameService._Load, using default serverLoader");
                serverLoader = new SaveGameDefaultLoader();
            }

            // Defaults are collected only on the first load of the registered list itself. The
            // server loader is then wrapped in a SaveGameDefaultsCollector, whose result becomes
            // Defaults. Later loads, or a different list, even with the same items, use the server
            // loader directly.
            if (this.Defaults == null && object.ReferenceEquals(saveables, this.Saveables))
            {
                var defaultsCollector = new SaveGameDefaultsCollector(serverLoader);

                foreach (var saveable in saveables)
                {
                    saveable.CleanupBeforeOnLoad();
                    saveable.OnLoad(localLoader, defaultsCollector);
                }
                this.Defaults = defaultsCollector.Defaults;
            }
            else
            {
                foreach (var saveable in saveables)
                {
                    saveable.CleanupBeforeOnLoad();
                    saveable.OnLoad(localLoader, serverLoader);
                }
            }
        }

        /// <summary>
        /// The current file is tried first, then older versioned files from newest to oldest; the
        /// first one that loads wins. If none loads, the default loader is returned, which
        /// CheckIfFirstLaunch reads as a first launch.
        /// </summary>
        ILoader CreateLocalLoader()
        {
            var cryptedLoader = new SaveGameJsonLoader();
            if(cryptedLoader.LoadFromStorage())
            {
                return cryptedLoader;
            }

            var loaders = new List<Pair<int,string>>();
            loaders.Add(new Pair<int,string>(14500, 14500+".sav"));
            loaders.Add(new Pair<int,string>(14400, 14400 + ".sav"));
            loaders.Add(new Pair<int,string>(14300, 14300 + ".sav"));
            loaders.Add(new Pair<int,string>(14200, 14200 + ".sav"));
            loaders.Add(new Pair<int,string>(14000, 14000+".sav"));
            loaders.Add(new Pair<int,string>(13000, 13000+".sav"));
            loaders.Add(new Pair<int,string>(12000, 12000+".sav"));
            loaders.Add(new Pair<int,string>(11000, 11000+".sav"));
            foreach (var loader in loaders)
            {
                var cLoader = new SaveGameJsonLoader(loader.Elem1, loader.Elem2);
                if (cLoader.LoadFromStorage())
                {
                    return cLoader;
                }
            }

            return new SaveGameDefaultLoader();
        }


        /// <summary>
        /// Deletes the plain JSON file and every .sav file in the persistent data folder, and
        /// clears PlayerPrefs. It unsubscribes from pause before quitting so quitting does not
        /// write a new save.
        /// </summary>
        public void Wipe()
        {
            this.cachedLocalLoader = null;

            FbLogin.Instance.Logout();

            AWSCognito.Instance.Wipe();

            File.Delete(Path.Combine(Application.persistentDataPath, SaveGameJsonSaver.JsonFilename));

            var saveFiles = Directory.GetFiles(Application.persistentDataPath, "*.sav");
            foreach (var file in saveFiles)
            {
                Debug.Log("Deleting " + file);
                File.Delete(file);
            }

            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            Game.Instance.ApplicationPaused -= this.OnApplicationPaused;

            Game.Quit();
        }

        /// <summary>
        /// Computed once from whether LocalLoader fell back to the default loader.
        /// LoadWithCustomServerLoader can set isFirstLaunch to false, but if no check had run yet,
        /// the next call recomputes and overwrites it.
        /// </summary>
        bool CheckIfFirstLaunch()
        {
            if (!this.didCheckForFirstLaunch)
            {
                this.didCheckForFirstLaunch = true;
                this.isFirstLaunch = this.LocalLoader is SaveGameDefaultLoader;
            }
            return this.isFirstLaunch;
        }
    }

}
