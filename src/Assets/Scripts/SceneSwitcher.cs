/*
 * Switches scenes through a blank intermediate scene while unloading and reloading asset bundles.
 * A lazily created singleton survives scene loads. LoadScene fires BeforeSceneLoad and starts
 * CoLoadScene, which shows a black camera, loads the scene named Empty, unloads bundles and unused
 * assets, and runs the caller's action. It then loads the bundles for the target scene and finally
 * the scene itself. The loadedBundle and loadedSceneBundle fields hold bundles from one switch
 * until UnloadBundles releases them in the next.
 */
using System;
using System.Collections;
using Plugins;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitcher : MonoBehaviour
{
    private static SceneSwitcher instance = null;

    public static SceneSwitcher Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("SceneSwitcher");
                instance = go.AddComponent<SceneSwitcher>();
                DontDestroyOnLoad(go);
            }

            return instance;
        }
    }

    public event Action BeforeSceneLoad = () => { };

    private Coroutine loadSceneCoroutine;
    private AssetBundle loadedBundle;
    private AssetBundle loadedSceneBundle;

    private void Awake()
    {
        IOSLogger.Log("SceneSwitcher.Awake");
        // AddComponent in Instance runs Awake before the field is assigned, so only a second
        // SceneSwitcher created some other way reaches this throw.
        if (instance != null) throw new Exception();
    }

    public void ReloadScene()
    {
        Instance.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadScene(string sceneName, Action actionBeforeLoadScene = null, bool loadBundle = true)
    {
        Debug.Log("SceneSwitcher.LoadScene " + sceneName);
        // Calls made while a switch is in progress are dropped rather than queued.
        if (loadSceneCoroutine != null)
        {
            Debug.LogWarning("already loading scene");
            return;
        }
        BeforeSceneLoad();

        loadSceneCoroutine = StartCoroutine(CoLoadScene(sceneName, actionBeforeLoadScene, loadBundle));
    }

    private IEnumerator CoLoadScene(string sceneName, Action actionBeforeLoadScene, bool loadBundle = true)
    {

        Debug.Log("SceneSwitcher.CoLoadScene " + sceneName);


        var go = new GameObject("go");
        var blackCamera = go.AddComponent<Camera>();
        blackCamera.clearFlags = CameraClearFlags.SolidColor;
        blackCamera.backgroundColor = Color.black;
        // An empty culling mask renders only the black clear color, which covers the screen while
        // scenes change. DontDestroyOnLoad keeps the camera through both loads.
        blackCamera.cullingMask = 0;
        DontDestroyOnLoad(go);

        // Loading the intermediate scene releases the current scene's objects. The yield lets that
        // load finish before the bundles are unloaded.
        SceneManager.LoadScene("Empty");
        yield return null;

        UnloadBundles();
        yield return null;

        Resources.UnloadUnusedAssets();
        GC.Collect();
        yield return null;

        if (actionBeforeLoadScene != null)
            actionBeforeLoadScene();

        loadSceneCoroutine = null;

        if (loadedBundle != null) throw new Exception("loadedBundle != null");
        if (loadedSceneBundle != null) throw new Exception("loadedSceneBundle != null");

        if (!AssetBundleUtils.DirectAssetsLoading)
        {
            // Bundle paths use the lower-cased scene name; for example, Battle loads
            // bundles/battle and scenes/battle.
            var sceneNameLower = sceneName.ToLowerInvariant();
            if (loadBundle)
                loadedBundle = AssetBundleUtils.LoadBundle(string.Concat("bundles/", sceneNameLower), GetType().Name);
            loadedSceneBundle = AssetBundleUtils.LoadBundle(string.Concat("scenes/", sceneNameLower), GetType().Name);

        }

        Debug.Log("SceneManager.LoadScene " + sceneName);
        SceneManager.LoadScene(sceneName);

        Debug.Log("CoDestroyCamera");
        // SceneManager.LoadScene takes effect on a later frame, so the black camera is removed one
        // frame afterwards.
        StartCoroutine(CoDestroyCamera(go));
    }

    private IEnumerator CoDestroyCamera(GameObject camera)
    {
        yield return null;
        Destroy(camera);
        Debug.Log("CoDestroyCamera done");
    }

    private void UnloadBundles()
    {
        if (loadedSceneBundle != null)
        {
            IOSLogger.Log("SceneSwitcher unloading scene bundle");
            // Unload(true) also destroys objects loaded from the bundle. The fields are set to
            // null so that the checks in CoLoadScene pass.
            loadedSceneBundle.Unload(true);
            loadedSceneBundle = null;
        }

        if (loadedBundle != null)
        {
            IOSLogger.Log("SceneSwitcher unloading bundle");
            loadedBundle.Unload(true);
            loadedBundle = null;
        }
    }
}
