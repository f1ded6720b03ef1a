// Stand-in for the NGUI asset (Tasharen's UI widgets): widgets keep their state, toggles and buttons raise their
// delegates, grids order their children and tweens move from -> to over their duration on the frame loop.
// Nothing is drawn. AnimationOrTween.cs (NGUI's own enum file, in src/Assets) is compiled in here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Imitates NGUI's widgets as plain state with nothing drawn. Toggles, progress bars and inputs run
/// their EventDelegate lists when their value changes. Layout helpers set child transforms
/// directly. Tweens advance a factor on each Update and run onFinished when it reaches either end.
/// </summary>
public class DoNotObfuscateNGUI : Attribute { }

public class EventDelegate
{
    MonoBehaviour m_target;
    string m_methodName;
    Action m_action;

    public MonoBehaviour target => m_target;
    public string methodName => m_methodName;

    public EventDelegate() { }
    public EventDelegate(Action action) { m_action = action; }
    public void Set(MonoBehaviour target, string methodName) { m_target = target; m_methodName = methodName; }

    public void Execute()
    {
        if (m_action != null) m_action();
        else if (m_target) m_target.GetType().GetMethod(m_methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(m_target, null);
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray()) d.Execute();
    }

    /// Adds the delegate unless one for the same target and method is in the list.
    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (!list.Any(d => d.m_action == null && d.m_target == ev.m_target && d.m_methodName == ev.m_methodName)) list.Add(ev);
    }
}

public static class NGUIText
{
    static readonly Regex s_symbols = new Regex(@"\[(?:[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[bisuc]|/?sub|/?sup|/?url[^\]]*)\]");
    public static string StripSymbols(string text) => text == null ? null : s_symbols.Replace(text, "");
}

public static class NGUITools
{
    /// <summary>
    /// The layer is ignored here, and any camera in the scene is returned, inactive ones included.
    /// NGUI instead looks for a camera whose culling mask contains the layer.
    /// </summary>
    public static Camera FindCameraForLayer(int layer) => UnityEngine.Object.FindObjectOfType<Camera>(true);

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = UnityEngine.Object.Instantiate(prefab, parent != null ? parent.transform : null);
        go.name = prefab.name;
        go.transform.localPosition = Vector3.zero;
        if (parent != null) go.layer = parent.layer;
        return go;
    }

    public static GameObject AddChild(this Transform t, GameObject prefab, int layer = -1)
    {
        var go = AddChild(t.gameObject, prefab);
        if (layer != -1) go.layer = layer;
        return go;
    }

    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount != 0)
        {
            var child = t.GetChild(0);
            child.parent = null;
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static void SetActive(GameObject go, bool state) => go.SetActive(state);
}

// ---------------------------------------------------------------- widgets
public class UIRect : MonoBehaviour
{
    public virtual float alpha { get; set; } = 1f;
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int depth;
    public int width = 100, height = 100;
    public override float alpha { get => color.a; set => color.a = value; }
    public virtual void MakePixelPerfect() { }
    public void SetDimensions(int w, int h) { width = w; height = h; }
}

public class UIBasicSprite : UIWidget
{
    public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
    public string spriteName;
}

public class UI2DSprite : UIBasicSprite { }

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}

public class UILabel : UIWidget
{
    public string text = "";
    public int maxLineCount;
    /// Printed size of the text, one character as 10 by 20 pixels (no font here).
    public Vector2 printedSize
    {
        get
        {
            var lines = NGUIText.StripSymbols(text ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * 10f, lines.Length * 20f);
        }
    }
}

public class UIPanel : UIRect
{
    /// <summary>
    /// The panel area is fixed at 1280 by 720 here, whereas NGUI's panel takes its size from its
    /// clipping region or the screen.
    /// </summary>
    public float width = 1280f, height = 720f;

    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector2 minArea = new Vector2(-width / 2, -height / 2), maxArea = new Vector2(width / 2, height / 2);
        var offset = Vector2.zero;
        float contentX = max.x - min.x, contentY = max.y - min.y;
        if (contentX > width) { float d = contentX - width; minArea.x -= d; maxArea.x += d; }
        if (contentY > height) { float d = contentY - height; minArea.y -= d; maxArea.y += d; }
        if (min.x < minArea.x) offset.x += minArea.x - min.x;
        if (max.x > maxArea.x) offset.x -= max.x - maxArea.x;
        if (min.y < minArea.y) offset.y += minArea.y - min.y;
        if (max.y > maxArea.y) offset.y -= max.y - maxArea.y;
        return offset;
    }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    /// <summary>
    /// Nothing in this stub runs onClick, whereas NGUI's button runs this list when it is clicked.
    /// </summary>
    public List<EventDelegate> onClick = new List<EventDelegate>();
}

public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    public int group;
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool m_value;

    public static UIToggle GetActiveToggle(int group) => AllToggles().FirstOrDefault(t => t.group == group && t.m_value);

    static IEnumerable<UIToggle> AllToggles() =>
        UnityEngine.Engine.s_objects.Where(g => g.IsLive).SelectMany(g => g.m_components.OfType<UIToggle>()).ToList();

    public bool value
    {
        get => m_value;
        set
        {
            if (m_value == value) return;
            if (!value && group != 0 && !optionCanBeNone && !AllToggles().Any(t => t != this && t.group == group && t.m_value)) return;
            m_value = value;
            if (value && group != 0)
                foreach (var t in AllToggles())
                    if (t != this && t.group == group && t.m_value) t.value = false;
            var prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    public void OnClick() => value = !value;
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float m_value;
    public float value
    {
        get => m_value;
        set { if (m_value == value) return; m_value = value; EventDelegate.Execute(onChange); }
    }
}

public class UISlider : UIProgressBar { }

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }
    public static UIInput current;
    public UILabel label;
    public InputType inputType;
    public bool isSelected { get; set; }
    [SerializeField] string m_value = "";
    public string value
    {
        get => m_value;
        set { m_value = value ?? ""; if (label) label.text = inputType == InputType.Password ? new string('*', m_value.Length) : m_value; }
    }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement;
    public float cellWidth = 200f, cellHeight = 200f;
    public bool hideInactive;

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        foreach (Transform t in transform)
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        return list;
    }

    public virtual void Reposition()
    {
        int i = 0;
        foreach (var t in GetChildList())
        {
            if (!t.gameObject.activeSelf) continue;
            t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0, 0) : new Vector3(0, -cellHeight * i, 0);
            i++;
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();
    public OnDragNotification onStoppedMoving;
    public UIPanel panel => GetComponent<UIPanel>() ?? gameObject.AddComponent<UIPanel>();

    /// The area the content's children take, from their positions (each widget its width and height).
    public Bounds bounds
    {
        get
        {
            var ws = GetComponentsInChildren<UIWidget>();
            if (ws.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var pts = ws.Select(w => transform.InverseTransformPoint(w.transform.position)).ToArray();
            float minX = ws.Select((w, i) => pts[i].x - w.width / 2f).Min(), maxX = ws.Select((w, i) => pts[i].x + w.width / 2f).Max();
            float minY = ws.Select((w, i) => pts[i].y - w.height / 2f).Min(), maxY = ws.Select((w, i) => pts[i].y + w.height / 2f).Max();
            return new Bounds(new Vector3((minX + maxX) / 2, (minY + maxY) / 2, 0), new Vector3(maxX - minX, maxY - minY, 0));
        }
    }

    /// <summary>
    /// Only the local position is zeroed here, whereas NGUI's ResetPosition aligns the content to
    /// the panel from its bounds.
    /// </summary>
    public void ResetPosition() => transform.localPosition = Vector3.zero;
}

public class UIWrapContent : MonoBehaviour
{
    public void SortAlphabetically()
    {
        var children = transform.Cast<Transform>().OrderBy(t => t.name, StringComparer.Ordinal).ToList();
        foreach (var t in children) { t.SetParent(null, false); }
        foreach (var t in children) { t.SetParent(transform, false); }
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        centeredObject = target != null ? target.gameObject : null;
        // The move is immediate here, whereas NGUI springs the panel to the target over several
        // frames.
        if (target != null) transform.localPosition = -target.localPosition;
    }

    /// Centres the child nearest to the middle of the view.
    public void Recenter()
    {
        Transform best = null;
        float bestDist = float.MaxValue;
        foreach (Transform t in transform)
        {
            if (!t.gameObject.activeSelf) continue;
            float d = (t.localPosition + transform.localPosition).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = t; }
        }
        CenterOn(best);
    }
}

/// Keeps its lines and prints them into its label.
public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public int paragraphHistory = 100;
    public float scrollValue;
    public readonly List<string> lines = new List<string>();
    public void Add(string text)
    {
        lines.Add(text);
        if (lines.Count > paragraphHistory) lines.RemoveAt(0);
        Print();
    }
    public void Clear() { lines.Clear(); Print(); }
    void Print() { if (textLabel) textLabel.text = string.Join("\n", lines); }
}

// ---------------------------------------------------------------- tweens
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f, delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float m_factor;
    bool m_playing;

    public AnimationOrTween.Direction direction { get; private set; } = AnimationOrTween.Direction.Forward;
    public float tweenFactor => m_factor;
    public bool isPlaying => m_playing;

    public void PlayForward() => Play(true);
    public void PlayReverse() => Play(false);
    public void Play(bool forward)
    {
        direction = forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
        m_playing = true;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        m_factor = direction == AnimationOrTween.Direction.Reverse ? 1f : 0f;
        Sample(m_factor);
    }

    void Update()
    {
        if (!m_playing) return;
        // The delay is never applied here, so a tween moves on its first Update after Play. NGUI
        // waits out the delay first.
        m_factor += (int)direction * (duration > 0 ? Time.deltaTime / duration : 1f);
        if (m_factor >= 1f || m_factor <= 0f)
        {
            m_factor = Mathf.Clamp01(m_factor);
            Sample(m_factor);
            m_playing = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        Sample(m_factor);
    }

    protected abstract void Sample(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    protected override void Sample(float f) => transform.localPosition = from + (to - from) * f;
}

public class TweenRotation : UITweener
{
    public Vector3 from, to;
    protected override void Sample(float f) => transform.localEulerAngles = from + (to - from) * f;
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void Sample(float f) => transform.localScale = from + (to - from) * f;
}

public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;
    protected override void Sample(float f)
    {
        var r = GetComponent<UIRect>();
        if (r) r.alpha = from + (to - from) * f;
    }
}
