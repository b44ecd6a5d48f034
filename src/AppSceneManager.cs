using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Calvovo.Managers;

/// <summary>
/// Singleton manager providing scene management (can be overrided for scene initialization / post-initialization)
/// </summary>
public class AppSceneManager : MonoBehaviour
{
    private static AppSceneManager instance;
    public Canvas Canvas;
    private static bool initialized = false;

    public static AppSceneManager Instance {
        get {
            return instance;
        }
    }

    /// <summary>
    /// The newest scene's manager always becomes the instance. One-time setup runs only on the
    /// first Awake, or after Reinitialize.
    /// </summary>
    public virtual void Awake ()
    {
        instance = this;
        if (!initialized) {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            initialized = true;
            AdvertisementManager.Instance.Init();
            if (!AudioManager.Instance.Mute) {
                AudioManager.Instance.SoundEffectsVolume = 1;
                AudioManager.Instance.SoundTrackVolume = 1;
            }
            // Subscribed only under the initialized guard, so the log handler is not added again
            // on each scene load; after Reinitialize the old subscription is removed first.
            Application.logMessageReceived -= new Application.LogCallback(ServerManager.Instance.HandleLogMessage);
            Application.logMessageReceived += new Application.LogCallback(ServerManager.Instance.HandleLogMessage);
        }
    }

    public void Restart ()
    {
        LoadScene (SceneManager.GetActiveScene ().name);
    }

    public static T GetScene<T> () where T : AppSceneManager
    {
        return instance as T;
    }

    public void LoadScene (string scene)
    {
        SceneManager.LoadScene (scene);
    }

    /// <summary>
    /// Only resets the flag; the next scene Awake repeats the one-time setup.
    /// </summary>
    public void Reinitialize ()
    {
        initialized = false;
    }
}
