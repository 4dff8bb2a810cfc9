/*
 * Loads a level either at start or when this object's button is clicked. With ShowLoadingScreen
 * set, the load runs asynchronously behind a pushed loading screen whose progress bar is updated
 * each frame. When it finishes, the screen is popped and OnFinishLoading runs once.
 */
using UnityEngine;

public class LoadLevel : MonoBehaviour
{
    public string LevelName;
    public bool LoadAtStart;
    public bool ShowLoadingScreen;
    public bool LevelIsAdditive;
    AsyncOperation asyncOps;
    UIProgressBar progressBar;
    GameObject loadingScreen_;
    public System.Collections.Generic.List<EventDelegate> OnFinishLoading = new System.Collections.Generic.List<EventDelegate>();
	
    // Use this for initialization
    void Start()
    {
        if (LoadAtStart)
        {
            Load();
        }
        else
        {
            gameObject.OnClick(delegate
            {
                Load();
            });
        }
    }

    /// <summary>
    /// Without a loading screen, only the additive load runs OnFinishLoading; a plain
    /// ScreenManager.LoadLevel does not run it here.
    /// </summary>
    void Load()
    {
        if (ShowLoadingScreen)
        {
            loadingScreen_ = ScreenManager.Current.PushScreen("gui/loadingui", null);
            progressBar = loadingScreen_.GetComponentInChildren<UIProgressBar>();
            if (LevelIsAdditive)
            {
                asyncOps = Application.LoadLevelAdditiveAsync(LevelName);
            }
            else
            {
                asyncOps = ScreenManager.LoadLevelAsync(LevelName);
            }
            // Called right away so the bar is set on the first frame, before Update takes over.
            UpdateProgress();
        }
        else
        {
            if (LevelIsAdditive)
            {
                Application.LoadLevelAdditive(LevelName);
                EventDelegate.Execute(OnFinishLoading);
            }
            else
            {
                ScreenManager.LoadLevel(LevelName);
            }
        }
    }
    void UpdateProgress()
    {
        if (progressBar != null && asyncOps != null)
        {
            progressBar.value = asyncOps.progress;
        }
        // Clearing asyncOps after completion stops Update from popping the screen or running the
        // callbacks again.
        if (asyncOps != null && asyncOps.isDone)
        {
            ScreenManager.Current.PopScreen();
            EventDelegate.Execute(OnFinishLoading);
            asyncOps = null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateProgress();
    }
}
