/*
 * A profile and settings window. Awake sets the name, labels, language icon and button listeners.
 * Start loads four toggles from saved settings and the notification state before subscribing to
 * their changes. Name editing runs as a coroutine around the on-screen keyboard, with a
 * screen-lock button that closes it. While the menu is enabled, permission changes resync the
 * notifications toggle, and ignoreOnNotificationsToggleChanged keeps code-driven toggle changes
 * out of the change handler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ProfileMenu : WindowMenu
{
    [SerializeField]
    private Button buttonEdit;

    [SerializeField]
    private Button buttonScreenLock;

    [SerializeField]
    private Button buttonFeedback;

    [SerializeField]
    private Button buttonSupport;

    [SerializeField]
    private TextV2 playerName;

    [SerializeField]
    private GameObject renameBar;

    [SerializeField]
    private PrefabInstance soundToggle;

    [SerializeField]
    private PrefabInstance musicToggle;

    [SerializeField]
    private PrefabInstance tipsToggle;

    [SerializeField]
    private PrefabInstance notificationsToggle;

    [SerializeField]
    private Button languageButton;

    [SerializeField]
    private Image languageImage;

    [SerializeField]
    private TextV2 languageText;

    [SerializeField]
    private TextV2 textSignInToFacebook;

    [SerializeField]
    private TextV2 supportText;

    [SerializeField]
    private PrefabInstance facebookLoginButton;

    [SerializeField]
    private SpriteHolder spriteHolderLanguages;

    /// <summary>
    /// Set by CoEditName while a keyboard is open, so the screen-lock button can close it.
    /// </summary>
    private TouchScreenKeyboard activeKeyboard;
    /// <summary>
    /// Set true around code-driven changes to the notifications toggle, so
    /// OnNotificationsToggleChanged returns early instead of treating them as user input.
    /// </summary>
    private bool ignoreOnNotificationsToggleChanged;

    protected override void Awake()
    {
        base.Awake();

        playerName.text = Settings.Instance.PlayerName;

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonScreenLock.onClick.AddListener(OnButtonScreenLockClicked);
        buttonEdit.onClick.AddListener(OnButtonEditClicked);
        buttonSupport.onClick.AddListener(OnButtonSupportClicked);

        // Hidden on App Store builds; when shown, the button opens the debug menu.
        buttonFeedback.gameObject.SetActive(!Game.IsAppStore);
        buttonFeedback.onClick.AddListener(OnButtonDebugClicked);
        languageButton.onClick.AddListener(OnLanguageButtonClicked);

        // Language selection icon displays the current selected language
        languageText.text = "Language";
        textSignInToFacebook.text = LocalizationManager.Instance.Get("gui.settingsmenu.signintofacebook");
        supportText.text = LocalizationManager.Instance.Get("gui.menu.support");
        // The sprite is keyed by the string form of the current language code.
        languageImage.sprite = spriteHolderLanguages.GetSprite(LocalizationManager.Instance.CurrentLanguageCode.ToString());
    }

    public override void Show()
    {
        base.Show();

        // It's very convenient to always have coins in the profile menu, mostly for before/after comparisons.
        MenuManager.Instance.ShowAllBars();
        // The toggle is resynced on every show, because permission may have changed while the menu
        // was hidden.
        UpdateNotificationsToggle();
    }

    public override void Hide()
    {
        base.Hide();
    }

    void OnEnable()
    {
        // The subscription follows enable and disable, so the handler is removed while the menu is
        // inactive.
        NotificationManager.Instance.PermissionChanged += UpdateNotificationsToggle;
    }

    void OnDisable()
    {
        NotificationManager.Instance.PermissionChanged -= UpdateNotificationsToggle;
    }

    void UpdateNotificationsToggle()
    {
        var toggle = notificationsToggle.GetInstance<Toggle>();

        // Assigning isOn fires onValueChanged; the flag makes that callback return, so syncing
        // never saves settings or requests permission.
        ignoreOnNotificationsToggleChanged = true;
        toggle.isOn = NotificationManager.Instance.CanSendNotifications;
        ignoreOnNotificationsToggleChanged = false;
    }

    void Start()
    {
        var toggle = soundToggle.GetInstance<Toggle>();
        // Each toggle's isOn is set before its listener is added, so these initial values are not
        // written back to settings.
        toggle.isOn = Settings.Instance.LocalSave.IsSoundOn;
        toggle.onValueChanged.AddListener(OnSoundChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.soundCaption");

        toggle = musicToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsMusicOn;
        toggle.onValueChanged.AddListener(OnMusicChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.musicCaption");

        toggle = tipsToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsTipsEnabled;
        toggle.onValueChanged.AddListener(OnTipsChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.tipsCaption");

        toggle = notificationsToggle.GetInstance<Toggle>();
        toggle.isOn = NotificationManager.Instance.CanSendNotifications;
        toggle.onValueChanged.AddListener(OnNotificationsToggleChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.notificationsCaption");
    }

    private void ChangeLanguage(LocalizationManager.Language language)
    {
        LocalizationManager.Instance.CurrentLanguage = language;
        // Reloading the active scene rebuilds its UI, so texts set in Awake pick up the new
        // language.
        SceneSwitcher.Instance.LoadScene(SceneManager.GetActiveScene().name, null, true);
    }

    void OnSoundChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsSoundOn = isChecked;
    }

    void OnMusicChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsMusicOn = isChecked;
        // Music settings are reapplied at once with the menu track, so the toggle takes effect
        // immediately.
        AudioPlayer.Instance.ApplyMusicSettings(AudioPlayer.MusicTrack.Menu);
    }

    void OnTipsChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsTipsEnabled = isChecked;
    }

    void OnNotificationsToggleChanged(bool isChecked)
    {
        if (ignoreOnNotificationsToggleChanged)
            return;

        // Switching on without permission snaps the toggle back off, guarded against re-entry, and
        // requests permission; PermissionChanged later resyncs the toggle from
        // CanSendNotifications.
        if (isChecked && !NotificationManager.Instance.HavePermission)
        {
            ignoreOnNotificationsToggleChanged = true;
            notificationsToggle.GetInstance<Toggle>().isOn = false;
            ignoreOnNotificationsToggleChanged = false;

            NotificationManager.Instance.RequestPermission();
        }
        else
        {
            // When permission exists, or when switching off, the choice is saved; switching off
            // also clears notifications.
            Settings.Instance.LocalSave.IsNotificationsEnabled = isChecked;
            if (!isChecked)
            {
                NotificationManager.Instance.ClearNotifications();
            }
        }
    }

    void OnButtonScreenLockClicked()
    {
        buttonScreenLock.gameObject.SetActive(false);
        // Closing the keyboard ends CoEditName's loop on its next frame, and that coroutine then
        // restores the rename UI.
        activeKeyboard.active = false;
        activeKeyboard = null;
    }

    void OnButtonEditClicked()
    {
        StartCoroutine(CoEditName());
    }

    void OnButtonDebugClicked()
    {
        MenuManager.Instance.Present<DebugMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus, null);
    }

    void OnButtonSupportClicked()
    {
        HelpShiftHandler.Instance.ShowFAQ();
    }

    IEnumerator CoEditName()
    {
        // Opens the keyboard pre-filled with the saved name, then shows the rename bar and screen
        // lock and hides the edit button.
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open(Settings.Instance.PlayerName);
        activeKeyboard = keyboard;

        buttonEdit.gameObject.SetActive(false);
        renameBar.gameObject.SetActive(true);
        buttonScreenLock.gameObject.SetActive(true);

        while (keyboard.active)
        {
            // Input is capped at 15 characters on every frame (a 17-character entry keeps its
            // first 15), and the label mirrors it live.
            if (keyboard.text.Length > 15)
                keyboard.text = keyboard.text.Substring(0, 15);

            playerName.text = keyboard.text;
            yield return null;
        }

        // After submit, empty text restores the saved name and non-empty text is shown and saved;
        // after cancel the label reverts. If done is false, the label keeps the typed text and
        // nothing is saved.
        if (keyboard.done)
        {
            if (!keyboard.wasCanceled)
            {
                if (string.IsNullOrEmpty(keyboard.text))
                {
                    playerName.text = Settings.Instance.PlayerName;
                }
                else
                { 
                    playerName.text = keyboard.text;
                    Settings.Instance.PlayerName = keyboard.text;
                }
            }
            else
            {
                playerName.text = Settings.Instance.PlayerName;
            }
        }

        // Runs on every exit path, so the edit button always comes back.
        renameBar.gameObject.SetActive(false);
        buttonEdit.gameObject.SetActive(true);
    }

    private void OnLanguageButtonClicked()
    {
        // Init is called on the language menu through the setup callback passed to Present.
        MenuManager.Instance.Present<LanguageSelectMenu>(option =>
        {
            option.Init();
        }, MenuManager.PresentMenuOptions.None, null);
    }
}
