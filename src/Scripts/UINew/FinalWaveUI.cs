/*
 * Shows a countdown to the final wave in supported battle modes, then starts the final wave. A
 * coroutine runs on the GameController. It waits for zombie spawning, captures the spawner's start
 * time and duration, and waits until 80% of that time has passed. It then fades the timer in and
 * updates it until the time runs out. After that it fades out and triggers the final-wave effects:
 * shake, sounds, music, crows and the overlay. Finally it calls InitFinalWave and raises the begin
 * event. BattleEnded stops the coroutine and fades the panel out.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FinalWaveUI : MonoBehaviour
{
    /// <summary>
    /// Used as a percentage: the timer appears once 80% of the time from spawn start to the final
    /// wave has elapsed.
    /// </summary>
    public const int TimePercentUntilAppear = 80;

    [SerializeField] private TextV2 timer;
    [SerializeField] private Crow crowPrefab;
    Color32 finalWaveOverlayColor = new Color32(127, 101, 73, 255);

    private CanvasGroup canvasGroup;
    private GameController gameController;
    private Camera mainCamera;
    
    private float startTime;
    private int secondsFromStartToFinalWave;

    /// <summary>
    /// Example: start at 10 s, 100 s to the final wave, fixedTime at 90 s gives 80/100 = 0.8, which
    /// meets the threshold. While the spawner is not spawning, the result is always false.
    /// </summary>
    private bool NeedAppear
    {
        get
        {
            if (!gameController.ZombieSpawner.IsSpawning)
                return false;
            
            float p1 = (Time.fixedTime - startTime) / (float)secondsFromStartToFinalWave;
            return p1 >= TimePercentUntilAppear * 0.01f;
        }
    }

    private Coroutine coroutineUpdateUI;
    private Tweener tweenerFade;
    private bool isShownFinalWaveOverlay;

    private void Awake ()
    {
        // Only these four modes keep the panel. In any other mode the object is deactivated in
        // Awake, so Start and the coroutine never run.
        switch (GameController.Settings.Mode)
        {
            case GameController.Mode.Campaign:
            case GameController.Mode.WallMart:
            case GameController.Mode.Xmas:
            case GameController.Mode.Rage:
                break;
            default:
                gameObject.SetActive(false);
                return;
        }

        canvasGroup = GetComponent<CanvasGroup>();

        // Shifts the panel left by the HUD safe-area inset of the right edge.
        int safeAreaInsetLeft = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);

        transform.SetLocalX(transform.localPosition.x - safeAreaInsetLeft);
	}
	
	private void Start ()
    {
        canvasGroup.alpha = 0f;
        gameController = GameController.Instance;
        mainCamera = gameController.MainCamera;
        // The coroutine is owned by the GameController, not by this object. It is stopped
        // explicitly in OnBattleEnded and keeps running if this object is deactivated.
        coroutineUpdateUI = gameController.StartCoroutine(CoUpdateUI());
        gameController.BattleEnded += OnBattleEnded;
    }

    private void OnDestroy()
    {
        if (gameController != null)
        {
            gameController.BattleEnded -= OnBattleEnded;
        }
    }

    private IEnumerator CoUpdateUI()
    {
        while (!gameController.ZombieSpawner.IsSpawning)
        {
            yield return WaitFor.FixedUpdate;
        }

        startTime = gameController.ZombieSpawner.StartTime;
        secondsFromStartToFinalWave = gameController.ZombieSpawner.SecondsFromStartToFinalWave;

        // Polls on WaitFor.Second until the 80% threshold is reached, then fades in over 0.3 s.
        while (!NeedAppear)
        {
            yield return WaitFor.Second;
        }

        tweenerFade = canvasGroup.DOFade(1, 0.3f).OnKill(()=>tweenerFade = null);

        while (true)
        {
            float elapsed = Time.fixedTime - startTime;
            UpdateUI(elapsed, secondsFromStartToFinalWave);
            // UpdateUI runs before this check, so the last update shows 00:00 once elapsed reaches
            // the total.
            if (elapsed >= secondsFromStartToFinalWave)
                break;

            yield return WaitFor.Second;
        }

        tweenerFade = canvasGroup.DOFade(0f, 0.3f).OnKill(()=>tweenerFade = null);

        gameController.CameraController.ShakeOnGroundHit(6f, 1);
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.FinalWave());
        AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.FinalWave);
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayFinalWaveStart());
        SpawnCrows();
        // The colour overlay is skipped while SandEffect is active.
        if (!SandEffect.Active)
        {
            ShowFinalWaveOverlay();
        }

        GameController.Instance.InitFinalWave();
        Events.Instance.RaiseFinalWaveBegin();
    }

    private void UpdateUI(float elapsed, float total)
    {
        float percent = elapsed / total;

        if (percent >= 1f)
            percent = 1f;

        // Adding 0.5 before the truncating cast rounds to the nearest second. For example, total
        // 100 and elapsed 38.7 give 61.8, which becomes 61 and is shown as "01:01".
        int secondsLeft = (int) (total - elapsed + 0.5f);
        if (secondsLeft < 0)
            secondsLeft = 0;

        int minutes = secondsLeft / 60;
        int seconds = secondsLeft % 60;
        
        timer.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    private void SpawnCrows()
    {
        const int Count = 10;

        var startPosition = mainCamera.transform.position;
        startPosition.z = 0f;

        // The orthographic half-height times the aspect ratio gives the horizontal half-extent, so
        // crows start past the right edge of the view.
        float aspectRatio = (float) mainCamera.pixelWidth / Screen.height;
        float distance = mainCamera.orthographicSize * aspectRatio;

        for (int i = 0; i < Count; ++i)
        {
            var crow = Instantiate(crowPrefab);
            // UnityEngine's integer Random.Range excludes its maximum. x lands 20 to 69 units
            // beyond the edge, and y lands between -20 and 139 relative to the camera.
            var position = startPosition + new Vector3(distance + 20f + Random.Range(0, 50), Random.Range(-20, 140), 0f);

            crow.transform.position = position;
        }
    }

    private void ShowFinalWaveOverlay()
    {
        if (GameController.Instance == null)
        {
            return;
        }
        
        // This flag ensures the overlay colour tween starts only once.
        if (isShownFinalWaveOverlay)
        {
            return;
        }

        isShownFinalWaveOverlay = true;

        var overlayEffect = GameController.Instance.MainCameraOverlay;
        // Tweens the camera overlay colour to the final-wave tint over 1 s.
        DOTween.To(() => overlayEffect.overlayColor, i => overlayEffect.overlayColor = i, finalWaveOverlayColor, 1f);
    }

    private void OnBattleEnded()
    {
        if(tweenerFade != null)
            tweenerFade.Kill();
        
        // If the battle ends before the countdown finishes, stopping the coroutine here means none
        // of the final-wave steps run.
        gameController.StopCoroutine(coroutineUpdateUI);
        canvasGroup.DOFade(0f, 0.5f).OnComplete(() => gameObject.SetActive(false));
    }
}
