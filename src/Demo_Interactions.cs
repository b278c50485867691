/*
 * Drives a demo menu. Scene changes go through SignalManager signals or GameManager additive
 * loads. The static Show collects every loaded scene except "Demo Scene" and "Test-Camera",
 * unloads them, and turns the menu back on once the last unload callback has run. Awake copies the
 * serialized menu object into a static field, so Show and Hide work only after an instance has
 * awoken. Video playback picks random files from the DemoVideos folder under StreamingAssets and
 * starts a new pick each time a clip ends.
 */
#region

using System;
using Veldador.Player;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IXMETEC;
using IXMETEC.MiniGame;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;
using Random = UnityEngine.Random;
#endregion

public class Demo_Interactions : MonoBehaviour
{
    [SerializeField]
    public GameObject DemoInterface;
    Transform SessionDisplay;


    /// <summary>
    /// Static copy of DemoInterface, set in Awake, so the static Show and ShowUI can reach the menu
    /// without an instance.
    /// </summary>
    public static GameObject _DemoInterface;
    public static Transform _SessionDisplay;

    [SerializeField] private VideoPlayer Video;
    [SerializeField] private GameObject VideoScreen;
    string PreviousVideoPath = "";
    public void Awake()
    {
        _DemoInterface = DemoInterface;
        Video.targetCamera = Camera.main;
    }

    public void Start(){

    }

    public void Update()
    {
      
    }


    #region Scene Managements
    // Changelvl

    public void LoadIntro(){

        SignalManager.SendSignal("LoadIntro");
    }

    public void LoadLvl1()
    {
        SignalManager.SendSignal("LoadLvl1");
    }
 
    public void LoadMES(string mes_ID)
    {
        // The scene is loaded additively by name, and the menu is hidden only in the completion
        // callback, so it stays visible while loading.
        GameManager.Instance.LoadSceneAsyncAdd(mes_ID, () =>
        {
            Hide();
        });
    }
    #endregion

    public static void Show()
    {
        string SceneName;
        List<string> ScenesToClose = new List<string>();

        int counter = 0;
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            SceneName = SceneManager.GetSceneAt(i).name;

            if (SceneName != "Demo Scene" && SceneName != "Test-Camera")
                ScenesToClose.Add(SceneName);
        }

        if(ScenesToClose.Count > 0)
        {
            // Each unload callback decrements counter, and only the one that reaches zero shows
            // the menu: with 3 scenes the callbacks leave 2, 1 and 0, and only the third calls
            // ShowUI and the fade.
            counter = ScenesToClose.Count;

            foreach (string sceneName in ScenesToClose)
            {
                GameManager.Instance.UnloadScene(sceneName, () =>
                {
                    if(--counter == 0)
                    {
                        ShowUI();
                        SceneTransition.FadeIn(1);
                    }
                });
            }
        }
        else
        {
            // With nothing to unload, the menu is shown at once and without a fade.
            ShowUI();
        }
    }

    private static void ShowUI()
    {
        _DemoInterface.SetActive(true);
    }

    public void Hide()
    {
        _DemoInterface.SetActive(false);
    }

    public void QuitGame()
    {
        Application.Quit();
    }


    #region VIDEO
    public void Video_Play()
    {
        StartCoroutine(Video_Play_Coroutine());
    }
    private IEnumerator Video_Play_Coroutine()
    {
        RandomVideo(Video);
        // After the first pick, each clip that reaches its end triggers RandomVideo again, so
        // playback keeps cycling.
        Video.loopPointReached += RandomVideo;

        // The screen is revealed only once the player is prepared and five more frames have
        // passed.
        while(!Video.isPrepared)
            yield return null;

        yield return null;
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        VideoScreen.SetActive(true);
    }

    private void RandomVideo(VideoPlayer vp)
    {
        string[] VideoPaths = Directory.GetFiles(Application.streamingAssetsPath + "/DemoVideos");
        if (VideoPaths == null || VideoPaths.Length == 0)
            return;
        string Path;
        // Draws random entries until one is not a .meta file and, when more than two files exist,
        // differs from the previous path; with exactly two files, such as one clip and its .meta,
        // a repeat is allowed so the loop can finish.
        do{
            Path = System.IO.Path.GetFullPath(VideoPaths[Random.Range(0, VideoPaths.Length)]);
        }while(System.IO.Path.GetExtension(Path) == ".meta" || (Path == PreviousVideoPath && VideoPaths.Length > 2));
        
        // The chosen path is stored for the next pick's repeat check.
        Video.url = PreviousVideoPath = Path;
        Video.Play();
    }

    public void Video_Quit()
    {
        Video.Stop();
        VideoScreen.SetActive(false);
    }
    #endregion
}
