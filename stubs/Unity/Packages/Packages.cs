// Stand-in for the small packages shipped inside the Unity project, with just the members the game
// calls: LeanTween (tweens run on the frame loop), Unity UI Extensions (TableLayoutGroup,
// ScrollRectExtensions), Cinemachine (virtual cameras hold their settings), the MHLab launcher flag,
// GraphQlClient's GraphApi asset, Living Birds' lb_Bird and SimpleSceneFader.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LTDescr
{
    static int nextId;
    public readonly int id = ++nextId;
    internal float from, to, duration, delay, elapsed;
    internal Action<float> apply;
    internal Action onComplete;
    internal bool easeOutSine;
    public LTDescr setDelay(float d) { delay = d; return this; }
    public LTDescr setOnComplete(Action a) { onComplete = a; return this; }
    public LTDescr setEaseOutSine() { easeOutSine = true; return this; }
}

/// <summary>Tweens advanced each frame; one of duration 0 lands at once.</summary>
public static class LeanTween
{
    static List<LTDescr> running = new List<LTDescr>();
    static Action tick;

    static LTDescr Add(Func<float> get, Action<float> set, float to, float time)
    {
        var d = new LTDescr { from = get(), to = to, duration = time, apply = set };
        if (tick == null) Devices.Register(tick = Advance);
        running.Add(d);
        if (time <= 0) { set(to); running.Remove(d); }
        return d;
    }

    static void Advance()
    {
        foreach (var d in running.ToArray())
        {
            d.elapsed += Time.deltaTime;
            if (d.elapsed < d.delay) continue;
            float t = d.duration <= 0 ? 1 : Mathf.Clamp01((d.elapsed - d.delay) / d.duration);
            if (d.easeOutSine) t = Mathf.Sin(t * Mathf.PI / 2);
            try { d.apply(Mathf.LerpUnclamped(d.from, d.to, t)); }
            catch (Exception e) { Debug.LogException(e); running.Remove(d); continue; }
            if (d.elapsed - d.delay >= d.duration)
            {
                running.Remove(d);
                try { d.onComplete?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static LTDescr alphaCanvas(CanvasGroup group, float to, float time) =>
        Add(() => group.alpha, v => { if (group != null) group.alpha = v; }, to, time);

    public static LTDescr size(RectTransform rect, Vector2 to, float time)
    {
        Vector2 start = rect.sizeDelta;
        return Add(() => 0, k => { if (rect != null) rect.sizeDelta = Vector2.LerpUnclamped(start, to, k); }, 1, time);
    }

    public static LTDescr descr(int id) => running.Find(d => d.id == id);

    internal static LTDescr alphaText(TMPro.TMP_Text text, float to, float time) =>
        Add(() => text.alpha, v => { if (text != null) text.alpha = v; }, to, time);
}

public static class LeanTweenExtensions
{
    public static LTDescr LeanAlphaText(this TMPro.TextMeshProUGUI text, float to, float time) => LeanTween.alphaText(text, to, time);
}

/// <summary>Living Birds' bird, with the project's own addition: a sound focus that quiets the birds.</summary>
public class lb_Bird : MonoBehaviour
{
    static List<Func<bool>> focus = new List<Func<bool>>();

    /// <summary>While the predicate holds, the birds are silent; it is dropped once it turns false.</summary>
    public static void TakeFocusOnSounds(Func<bool> whileTrue) => focus.Add(whileTrue);

    internal static bool SoundsFocused
    {
        get
        {
            focus.RemoveAll(f => { try { return !f(); } catch { return true; } });
            return focus.Count > 0;
        }
    }

    void Update()
    {
        var source = GetComponent<AudioSource>();
        if (source != null) source.mute = SoundsFocused;
    }

    public void KillBirdWithForce(Vector3 force) => Destroy(gameObject);
}

public static class SimpleSceneFader
{
    public static void ChangeSceneWithFade(string sceneName) => SceneManager.LoadScene(sceneName);
}

namespace UnityEngine.UI.Extensions
{
    /// <summary>Holds its column widths; layout rebuilds do nothing.</summary>
    public class TableLayoutGroup : LayoutGroup
    {
        [SerializeField] float[] columnWidths = new float[] { 96 };
        public float[] ColumnWidths { get => columnWidths; set => columnWidths = value; }
    }

    public static class ScrollRectExtensions
    {
        public static void ScrollToTop(this ScrollRect scrollRect) => scrollRect.normalizedPosition = new Vector2(0, 1);
        public static void ScrollToBottom(this ScrollRect scrollRect) => scrollRect.normalizedPosition = new Vector2(0, 0);
    }
}

namespace Cinemachine
{
    public class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineComposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
        public bool m_CenterOnActivate = true;
        public float m_DeadZoneWidth, m_SoftZoneWidth = 0.8f, m_SoftZoneHeight = 0.8f;
        public float m_HorizontalDamping = 0.5f, m_VerticalDamping = 0.5f;
    }

    /// <summary>Holds its priority, follow and look-at targets and pipeline components.</summary>
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public int m_Priority = 10;
        public Transform m_LookAt;
        readonly List<CinemachineComponentBase> pipeline = new List<CinemachineComponentBase>();
        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public GameObject VirtualCameraGameObject => gameObject;
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => (T)pipeline.Find(c => c is T && c != null);
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            pipeline.RemoveAll(c => c is T);
            var c = gameObject.AddComponent<T>();
            pipeline.Add(c);
            return c;
        }
    }
}

namespace MHLab.Patch.Launcher.Scripts
{
    public static class LauncherUpdater
    {
        public static bool DevLauncher;
    }
}

namespace GraphQlClient.Core
{
    /// <summary>The GraphQL client's API asset: it keeps the token the game hands it.</summary>
    public class GraphApi : ScriptableObject
    {
        string authToken;
        public void SetAuthToken(string auth) => authToken = auth;
    }
}
