/*
 * Builds the scene's objects by hand and drives them from text commands. The constructor resets
 * Player, makes a camera and a canvas, then creates the spine, list, config, file and help objects
 * and assigns each script the references it reads, so it must finish before any command runs. Run
 * splits a line into a command word and the rest, resolves labels to objects through Find, calls
 * the matching handler and then advances one frame. Show walks every active root depth-first and
 * prints each object's UI state, then the skeleton, clip and cursor lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using SpringGUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the scene's part: builds the objects the scripts expect, sets their fields as the scene
/// would, and turns a line of input into the pointer, key and button events Unity would deliver.
/// </summary>
public class Scene
{
    public Camera camera;
    public SpineCreateControl spine;
    public ConfigController config;
    public FileCtrl files;
    public ListType2 animList, skinList, shaderList, slotList;
    public Text motionText;
    public GameObject panel, tooltip;
    public InfoPanelController help;
    /// <summary>
    /// Every UI object made through Child(canvas, ...) sits under this transform, which is how Find
    /// and Describe reach the lists, panel, tooltip and help button.
    /// </summary>
    readonly Transform canvas;

    public Scene(string rootFolder)
    {
        Player.Reset();
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        // Unity cameras look along +z, so placing it ten units back keeps objects at z = 0 in
        // view.
        cam.transform.position = new Vector3(0, 0, -10);
        camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;

        var spineObj = new GameObject("SpineCreateControl");
        spineObj.AddComponent<AudioSource>();
        spine = spineObj.AddComponent<SpineCreateControl>();
        // The order matters: index 0 becomes the starting shader of the material on the next line.
        spine.shaders = new[] { "Spine/Skeleton", "Spine/Skeleton Tint", "Spine/Skeleton Fill" }.Select(Shader.Find).ToArray();
        spine.material = new Material(spine.shaders[0]) { name = "SkeletonMaterial" };

        animList = List("AnimList", false);
        skinList = List("SkinList", false);
        shaderList = List("ShaderList", false);
        // Only the slot list gets a slider prefab; the other three get toggle items.
        slotList = List("SlotList", true);
        motionText = Child(canvas, "MotionText").AddComponent<Text>();

        var configObj = new GameObject("ConfigController");
        config = configObj.AddComponent<ConfigController>();
        config.rootFolder = rootFolder;
        config.animList = animList;
        config.skinList = skinList;
        config.shaderList = shaderList;
        config.slotList = slotList;
        config.motionText = motionText;

        var filesObj = new GameObject("FileCtrl");
        var show = Child(canvas, "ShowModelTree").AddComponent<Toggle>();
        Label(show.gameObject, "Models");
        // Set before the listener is added, so switching it on here does not call ShownFiletree.
        show.isOn = true;
        var unpack = Child(canvas, "UnpackButton");
        Label(unpack, "Unpack");
        files = filesObj.AddComponent<FileCtrl>();
        files.modelTree = Child(canvas, "ModelTree").AddComponent<UITree>();
        files.modelInPackageTree = Child(canvas, "PackageTree").AddComponent<UITree>();
        files.relatedFileTree = Child(canvas, "RelatedTree").AddComponent<UITree>();
        files.isShowModelTree = show;
        files.unpackLpkBtn = unpack;
        files.live2dIcon = Icon("live2dIcon");
        files.spineIcon = Icon("spineIcon");
        files.lpkIcon = Icon("lpkIcon");
        // The scene wires the toggle to FileCtrl.ShownFiletree, as its persistent call does.
        show.onValueChanged.AddListener(_ => files.ShownFiletree(show));

        panel = Child(canvas, "Panel");
        var drag = panel.AddComponent<DragMove>();
        drag.panel = panel.GetComponent<RectTransform>();
        drag.moveCursorImg = new Texture2D(16, 16) { name = "moveCursor" };
        tooltip = Child(canvas, "Tooltip");
        var tip = Child(tooltip.transform, "TooltipText").AddComponent<Text>();
        // Inactive, so Find and Describe skip it and its text until something activates it.
        tooltip.SetActive(false);
        var helpObj = Child(canvas, "Help");
        Label(helpObj, "?");
        help = helpObj.AddComponent<InfoPanelController>();
        help.infoPanel = tooltip;
        help.infoText = tip;
        help.information = "Click a model to load it";
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's local position, rotation and
    /// scale instead of adjusting them to keep its world pose.
    /// </summary>
    static GameObject Child(Transform parent, string name)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent, false);
        return obj;
    }

    static void Label(GameObject obj, string text)
    {
        // The text lives on a child named "Label", so Find by text returns that child and Click
        // climbs to the handler on its parent through GetComponentInParent.
        Child(obj.transform, "Label").AddComponent<Text>().text = text;
    }

    static Sprite Icon(string name)
    {
        // A 1x1 texture is enough; only the sprite's name is read back, which Describe prints in
        // brackets.
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    // A list: the prefab (inactive) and "Content" side by side under the list object.
    ListType2 List(string name, bool sliders)
    {
        var list = Child(canvas, name).AddComponent<ListType2>();
        var prefab = Child(list.transform, sliders ? "SliderItem" : "Item");
        // The prefab stays inactive, so Find and Describe never match the template itself, only
        // items made from it.
        prefab.SetActive(false);
        if (sliders)
        {
            Label(prefab, "");
            var slider = Child(prefab.transform, "Slider").AddComponent<Slider>();
            // A new slider row starts at 1 until a value is set.
            slider.value = 1;
            list.sliderPrefab = prefab;
        }
        else
        {
            Child(prefab.transform, "Checkmark").AddComponent<Image>().gameObject.SetActive(false);
            Label(prefab, "");
            prefab.AddComponent<Toggle>();
            list.itemPrefab = prefab;
        }
        Child(list.transform, "Content");
        return list;
    }

    /// <summary>The first active object showing that text, or named so.</summary>
    public GameObject Find(string label)
    {
        // Text wins over names: every active root is searched for a matching Text before any name
        // is tried, so a label "Models" is found even when an object named "Models" also exists.
        // GetComponentsInChildren with false skips inactive objects. If neither pass matches,
        // ArgumentException is thrown, which Main prints as an error.
        foreach (var root in Player.roots.Where(r => r.activeSelf))
        {
            var text = root.GetComponentsInChildren<Text>(false).FirstOrDefault(t => t.text == label);
            if (text != null) return text.gameObject;
        }
        return Player.roots.Where(r => r.activeSelf).SelectMany(r => r.GetComponentsInChildren<Transform>(false))
            .FirstOrDefault(t => t.name == label)?.gameObject ?? throw new ArgumentException("nothing shows " + label);
    }

    /// <summary>
    /// GetComponentInParent looks at the found object first, then its ancestors, so clicking a
    /// label reaches the Toggle or button above it; if none has a handler, the call throws and Main
    /// reports it.
    /// </summary>
    public void Click(string label) => Find(label).GetComponentInParent<IPointerClickHandler>().OnPointerClick(new PointerEventData());

    public void Hover(string label) => Find(label).GetComponentInParent<IPointerEnterHandler>().OnPointerEnter(new PointerEventData());

    public void Leave(string label) => Find(label).GetComponentInParent<IPointerExitHandler>().OnPointerExit(new PointerEventData());

    /// <summary>
    /// In a slider row the Label and the Slider are siblings, so the row is named by its text:
    /// "hair" finds the Label, its parent is the row, and the row's Slider gets the value.
    /// </summary>
    public void Slide(string label, float value) => Find(label).transform.parent.GetComponentInChildren<Slider>().value = value;

    public void Drag(string name, float dx, float dy) =>
        Find(name).GetComponentInParent<IDragHandler>().OnDrag(new PointerEventData { delta = new Vector2(dx, dy) });

    /// <summary>A button wired to a public method with at most one argument, as a persistent call is.</summary>
    public object Call(string target, string method, string arg)
    {
        // The word curControl selects spine.curControl; any other target is the first
        // MonoBehaviour, inactive ones included, whose type name matches, and First throws when
        // there is none.
        object obj = target == "curControl" ? spine.curControl
            : Player.roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).First(c => c.GetType().Name == target);
        // Overloads are told apart only by argument count, so with two one-argument overloads the
        // first that GetMethods returns is used.
        var m = obj.GetType().GetMethods().First(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
        object[] args = arg == null ? new object[0] : new[] { Argument(m.GetParameters()[0].ParameterType, arg) };
        // Invoke wraps an exception thrown by the method in a TargetInvocationException, which is
        // why Main prints the inner exception's message.
        return m.Invoke(obj, args);
    }

    object Argument(Type type, string arg)
    {
        if (type == typeof(string)) return arg;
        // Converted with the invariant culture, so "0.5" and "true" parse the same on every
        // machine.
        if (type == typeof(int) || type == typeof(float) || type == typeof(bool)) return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        var obj = Find(arg);
        // Any other type is an object looked up by label; for a component type, the first match on
        // it or its children, inactive included. Example: "ShowModelTree" shows no such text, so
        // the name pass finds the toggle object and its Toggle is passed.
        return type == typeof(GameObject) ? obj : obj.GetComponentsInChildren<Component>(true).First(type.IsInstanceOfType);
    }

    /// <summary>Runs one line of input; returns what it prints.</summary>
    public string Run(string line)
    {
        // Splitting into at most two parts keeps the spaces in the rest, so labels with spaces
        // work for click, hover and leave; without a rest it is null and those commands throw.
        var words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            // A blank line prints nothing and advances no frame; so do show and frames, which
            // return before the shared Frame call.
            case "": return "";
            case "show": return Show();
            case "frames": Player.Frames(int.Parse(rest)); return "";
            case "click": Click(rest); break;
            case "hover": Hover(rest); break;
            case "leave": Leave(rest); break;
            case "pointer":
                var p = rest.Split(' ');
                Input.mousePosition = new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture), 0);
                break;
            // The key name must match a KeyCode member exactly, e.g. "Escape".
            case "key": Input.PressKey(Enum.Parse<KeyCode>(rest)); break;
            case "slide":
                // The last space splits off the value, so the label may hold spaces: "slide hair
                // tip 0.5" slides "hair tip" to 0.5.
                int cut = rest.LastIndexOf(' ');
                Slide(rest.Substring(0, cut), float.Parse(rest.Substring(cut + 1), CultureInfo.InvariantCulture));
                break;
            case "drag":
                // Split on every space, so the name cannot contain one: "drag Panel 10 -5".
                var d = rest.Split(' ');
                Drag(d[0], float.Parse(d[1], CultureInfo.InvariantCulture), float.Parse(d[2], CultureInfo.InvariantCulture));
                break;
            case "call":
                // At most three parts, so the argument may hold spaces: "call ConfigController
                // OnSelectModel_i 0".
                var c = rest.Split(' ', 3);
                var result = Call(c[0], c[1], c.Length > 2 ? c[2] : null);
                Player.Frame();
                // A void method gives null from Invoke and prints nothing.
                return result == null ? "" : result + "\n";
            default: return "unknown command: " + words[0] + "\n";
        }
        // Each event command is followed by exactly one frame, so a later show sees the state
        // after the event was handled.
        Player.Frame();
        return "";
    }

    /// <summary>The screen as text: the active objects with their texts, sprites and values, then the skeleton and the clip.</summary>
    public string Show()
    {
        var sb = new StringBuilder();
        foreach (var root in Player.roots.Where(r => r.activeSelf)) Describe(root.transform, 0, sb);
        var tf = spine.curControl?.GetSpineAnimTransform();
        if (tf != null)
        {
            // The field is read by reflection as dynamic, so AnimationName, skeleton.Skin and
            // timeScale are bound at run time and whatever type the control holds works as long as
            // it has those members.
            dynamic anim = spine.curControl.GetType().GetField("spineAnimation").GetValue(spine.curControl);
            sb.AppendLine($"{spine.GetVersion()} animation: {anim.AnimationName} skin: {anim.skeleton.Skin?.Name} shader: " +
                $"{spine.material.shader.name} speed: {anim.timeScale} scale: {tf.localScale.y:0.00} rotation: {tf.localRotation.eulerAngles.z:0} position: {tf.position}");
        }
        else if (spine.version != null) sb.AppendLine(spine.GetVersion());
        var voice = spine.asVoice;
        // Printed only when a clip is assigned, with its length to two decimals.
        if (voice != null && voice.clip != null) sb.AppendLine($"clip: {voice.clip.name} {voice.clip.length:0.00}s {(voice.isPlaying ? "playing" : "stopped")}");
        if (Cursor.texture != null) sb.AppendLine("cursor: " + Cursor.texture.name);
        return sb.ToString();
    }

    static void Describe(Transform t, int depth, StringBuilder sb)
    {
        // An inactive object is skipped with its whole subtree.
        if (!t.gameObject.activeSelf) return;
        // Two spaces per level, so a label two levels below a root reads "    Label".
        sb.Append(' ', depth * 2).Append(t.name);
        var text = t.GetComponent<Text>();
        if (text != null) sb.Append(" \"").Append(text.text).Append('"');
        var image = t.GetComponent<Image>();
        if (image != null && image.sprite != null) sb.Append(" [").Append(image.sprite.name).Append(']');
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) sb.Append(toggle.isOn ? " (on)" : " (off)");
        var slider = t.GetComponent<Slider>();
        // Slider values print with the invariant culture and two decimals, e.g. " = 1.00".
        if (slider != null) sb.Append(" = ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture));
        var rect = t.GetComponent<RectTransform>();
        // The rect is used unchecked, so every active object reached must carry a RectTransform;
        // placement prints for any object with a width and always for the draggable panel.
        if (rect.sizeDelta.x != 0 || t.GetComponent<DragMove>() != null) sb.Append(" at ").Append(t.position).Append(" size ").Append(rect.sizeDelta);
        sb.AppendLine();
        for (int i = 0; i < t.childCount; i++) Describe(t.GetChild(i), depth + 1, sb);
    }
}
