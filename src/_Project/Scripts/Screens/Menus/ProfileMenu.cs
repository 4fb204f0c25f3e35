/*
 * Profile and settings window. Awake fills the texts and hides controls that depend on the
 * platform or on enabled features. Start copies the saved sound, music, tips and notification
 * settings into their toggles and then subscribes handlers that write changes back to
 * Settings.LocalSave. While the component is enabled, notification permission changes resync the
 * notifications toggle, guarded by a flag so that programmatic changes are not taken as user
 * input. Renaming runs a coroutine that follows the touchscreen keyboard frame by frame.
 */
#pragma warning disable 0649
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine.SceneManagement;
using Leaderboards;

public class ProfileMenu : WindowMenu
{
    [SerializeField] private Button buttonEdit;
    [SerializeField] private Button buttonScreenLock;
    [SerializeField] private Button buttonFeedback;
    [SerializeField] private Button buttonSupport;
    [SerializeField] private GreenButton buttonAchievements;
    [SerializeField] private GreenButton buttonPrivacy;
    [SerializeField] private TextV2 playerName;
    [SerializeField] private GameObject renameBar;
    [SerializeField] private PrefabInstance soundToggle;
    [SerializeField] private PrefabInstance musicToggle;
    [SerializeField] private PrefabInstance tipsToggle;
    [SerializeField] private PrefabInstance notificationsToggle;
    [SerializeField] private Button languageButton;
    [SerializeField] private TextV2 languageText;
    [SerializeField] private TextV2 textSignInToFacebook;
    [SerializeField] private TextV2 supportText;
    [SerializeField] private PrefabInstance facebookLoginButton;
    [SerializeField] private SpriteHolder spriteHolderLanguages;
    [SerializeField] private RectTransform settingsGroup;
    [SerializeField] private RectTransform settingsGroupBottom;

    /// <summary>
    /// Keyboard opened by CoEditName, kept here so the screen lock button can close it.
    /// </summary>
    private TouchScreenKeyboard activeKeyboard;

    /// <summary>
    /// Raised around programmatic isOn changes so OnNotificationsToggleChanged neither saves a
    /// setting nor requests permission for them.
    /// </summary>
    private bool ignoreOnNotificationsToggleChanged;
    
    protected override void Awake()
    {
        base.Awake();
        playerName.text = Settings.Instance.PlayerName;
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonScreenLock.onClick.AddListener(OnButtonScreenLockClicked);
        buttonEdit.onClick.AddListener(OnButtonEditClicked);
        // The feedback button, which opens the debug menu, is hidden when Game.IsAppStore is true.
        buttonFeedback.gameObject.SetActive(!Game.IsAppStore);
        buttonFeedback.onClick.AddListener(OnButtonDebugClicked);
        languageButton.onClick.AddListener(OnLanguageButtonClicked);

        // On WSA the Facebook text, support button and bottom settings group are hidden, and the
        // settings group is reduced to a height of 99 to close the gap.
        if (Utils.Platform.IsWSA)
        {
            textSignInToFacebook.gameObject.SetActive(false);
            buttonSupport.gameObject.SetActive(false);
            settingsGroupBottom.gameObject.SetActive(false);
            settingsGroup.sizeDelta = new Vector2(settingsGroup.sizeDelta.x, 99);
        }
        else
        {
            // The key ends with Application.platform, so each platform gets its own sign-in text.
            textSignInToFacebook.text = LocalizationManager.Instance.Get("gui.settingsmenu.signintofacebook." + Application.platform);
            buttonSupport.onClick.AddListener(OnButtonSupportClicked);
        }

        if (AchievementService.Instance.IsFeatureEnabled)
        {
            buttonAchievements.gameObject.SetActive(true);
            buttonAchievements.Text.text = LocalizationManager.Instance.Get("achievements");
            buttonAchievements.onClick.AddListener(OnAchievementsButtonClicked);
        }
        else
        {
            buttonAchievements.gameObject.SetActive(false);
        }

        buttonPrivacy.Text.text = LocalizationManager.Instance.Get("privacy");
        buttonPrivacy.onClick.AddListener(OnPrivacyButtonClicked);

        languageText.text = LocalizationManager.Instance.Get("gui.settingsmenu.language");
        supportText.text = LocalizationManager.Instance.Get("gui.menu.support");
    }

    public override void Show()
    {
        base.Show();

        // Paired with MoveAllBarsToBack in Hide, which runs before base.Hide.
        MenuManager.Instance.MoveAllBarsToFront();
        // Resynced on every show because permission may have changed while the menu was hidden.
        UpdateNotificationsToggle();
    }

    public override void Hide()
    {
        MenuManager.Instance.MoveAllBarsToBack();
        base.Hide();
    }

    private void OnEnable()
    {
        // The handler is attached only while the component is enabled; OnDisable removes it again
        // so the manager does not call into a disabled menu.
        NotificationManager.Instance.PermissionChanged += UpdateNotificationsToggle;
    }

    private void OnDisable()
    {
        NotificationManager.Instance.PermissionChanged -= UpdateNotificationsToggle;
    }

    private void UpdateNotificationsToggle()
    {
        // On WSA, Start hides the notifications toggle, so there is nothing to sync.
        if (Utils.Platform.IsWSA)
            return;

        var toggle = notificationsToggle.GetInstance<Toggle>();

        ignoreOnNotificationsToggleChanged = true;
        toggle.isOn = NotificationManager.Instance.CanSendNotifications;
        ignoreOnNotificationsToggleChanged = false;
    }

    private void Start()
    {
        // Each isOn is set before its listener is added, so loading the saved values does not run
        // the change handlers.
        var toggle = (Toggle)soundToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsSoundOn;
        toggle.onValueChanged.AddListener(OnSoundChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.soundCaption");

        toggle = (Toggle)musicToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsMusicOn;
        toggle.onValueChanged.AddListener(OnMusicChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.musicCaption");

        toggle = (Toggle)tipsToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsTipsEnabled;
        toggle.onValueChanged.AddListener(OnTipsChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.tipsCaption");

        toggle = (Toggle)notificationsToggle.GetInstance<Toggle>();
        if (!Utils.Platform.IsWSA)
        {
            toggle.isOn = NotificationManager.Instance.CanSendNotifications;
            toggle.onValueChanged.AddListener(OnNotificationsToggleChanged);
            toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.notificationsCaption");
        }
        else
        {
            toggle.gameObject.SetActive(false);
        }
    }

    private void ChangeLanguage(LocalizationManager.Language language)
    {
        LocalizationManager.Instance.CurrentLanguage = language;
        // Reloads the active scene so every text is rebuilt in the new language.
        SceneSwitcher.Instance.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void OnSoundChanged(bool isChecked)
    {
        // Skips the reload or unload when the value has not changed.
        if (Settings.Instance.LocalSave.IsSoundOn == isChecked)
            return;

        Settings.Instance.LocalSave.IsSoundOn = isChecked;

        if (isChecked)
            SoundManager.Instance.Init();
        else
            SoundManager.Instance.UnloadAll();
    }

    private void OnMusicChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsMusicOn = isChecked;
        // Applies the new music setting using the menu track.
        AudioPlayer.Instance.ApplyMusicSettings(AudioPlayer.MusicTrack.Menu);
    }

    private void OnTipsChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsTipsEnabled = isChecked;
    }

    private void OnNotificationsToggleChanged(bool isChecked)
    {
        if (ignoreOnNotificationsToggleChanged)
            return;

        // Checking the box without permission sets it back to off and requests permission; if
        // permission changes, PermissionChanged calls UpdateNotificationsToggle, which sets the
        // toggle.
        if (isChecked && !NotificationManager.Instance.HavePermission)
        {
            ignoreOnNotificationsToggleChanged = true;
            notificationsToggle.GetInstance<Toggle>().isOn = false;
            ignoreOnNotificationsToggleChanged = false;

            NotificationManager.Instance.RequestPermission();
        }
        else
        {
            // Otherwise the choice is stored, and turning notifications off also clears pending
            // ones.
            Settings.Instance.LocalSave.IsNotificationsEnabled = isChecked;
            if (!isChecked)
                NotificationManager.Instance.ClearNotifications();
        }
    }

    private void OnButtonScreenLockClicked()
    {
        buttonScreenLock.gameObject.SetActive(false);
        // The button is shown only while CoEditName runs, so activeKeyboard is set here; closing
        // it ends that coroutine's loop.
        activeKeyboard.active = false;
        activeKeyboard = null;
    }

    private void OnButtonEditClicked()
    {
        StartCoroutine(CoEditName());
    }

    private void OnButtonDebugClicked()
    {
        MenuManager.Instance.Present<DebugMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnButtonSupportClicked()
    {
        HelpShiftHandler.Instance.ShowFAQ("Support");
    }

    private IEnumerator CoEditName()
    {
        // The keyboard opens with the current name as its text.
        var keyboard = TouchScreenKeyboard.Open(Settings.Instance.PlayerName, TouchScreenKeyboardType.Default);
        activeKeyboard = keyboard;

        buttonEdit.gameObject.SetActive(false);

        renameBar.gameObject.SetActive(true);
        buttonScreenLock.gameObject.SetActive(true);

        // Each frame while the keyboard is open, text longer than 15 characters is cut to 15, so
        // an 18-character entry keeps its first 15, and the label mirrors it.
        while (keyboard.active)
        {
            if (keyboard.text.Length > 15)
            {
                keyboard.text = keyboard.text.Substring(0, 15);
            }

            playerName.text = keyboard.text;
            yield return null;
        }

        // Canceled, or Done with empty text, restores the saved name; Done with text saves it. Any
        // other status leaves the typed text shown but unsaved.
        if (keyboard.status == TouchScreenKeyboard.Status.Canceled)
        {
            playerName.text = Settings.Instance.PlayerName;
        }
        else if (keyboard.status == TouchScreenKeyboard.Status.Done)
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

        renameBar.gameObject.SetActive(false);

        buttonEdit.gameObject.SetActive(true);
    }

    private void OnLanguageButtonClicked()
    {
        MenuManager.Instance.Present<LanguageSelectMenu>(m => m.Init());
    }

    /// <summary>
    /// The profile menu is not restored when menu state is saved.
    /// </summary>
    public override bool CanSaveState()
    {
        return false;
    }

    private void OnAchievementsButtonClicked()
    {
        // Achievements open only after leaderboard authentication succeeds; otherwise the service
        // handles the warning.
        LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(() => AchievementService.Instance.Show());
    }

    private void OnPrivacyButtonClicked()
    {
        // The button only opens the privacy menu when consent was accepted by the user; in any
        // other state it does nothing.
        if (PrivacyManager.Instance.PrivacyState == PrivacyManager.State.AcceptedByUser)
            MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted), MenuManager.PresentMenuOptions.HideTopMenu);
    }
}
