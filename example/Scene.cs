using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does what the engine's scene load does for SnapCrypt: builds the canvas with every panel,
/// control, text and picture that SnapCrypt's public fields name (each object is named after its
/// field; array entries get the index's name, e.g. m_SaveImageButtons[eCREATE]), assigns the
/// fields, wires the fields' changes, then activates it all. The panels are overlays on the canvas,
/// inactive at the start except the home panel. Buttons that are no field are named after the
/// command they run; each button's onClick runs its command, as the saved scene wires it.
/// </summary>
public static class Scene
{
    static readonly List<GameObject> s_Objects = new List<GameObject>();
    // What each button's onClick runs, as a command.
    static readonly Dictionary<Button, string> s_Commands = new Dictionary<Button, string>();
    // The buttons that are SnapCrypt's fields, and the method each one runs.
    static readonly Dictionary<string, string> s_FieldCommands = new Dictionary<string, string>
    {
        ["m_BuyButton"] = "OnGotoBuyPanel", ["m_WriteTextDoneButton"] = "OnInputTaken", ["m_SaveImageButtons"] = "OnSavePressed",
    };
    static GameObject s_Canvas;

    /// <summary>The object of that name, or null.</summary>
    public static GameObject Find(string name) => s_Objects.Find(go => go && go.name == name);

    /// <summary>Clears the engine, builds the scene, starts it and runs it until it is idle.</summary>
    public static SnapCrypt Build()
    {
        EngineLoop.Reset();
        s_Objects.Clear();
        s_Commands.Clear();

        // The canvas is built inactive, so every Awake runs at the end, once the fields are set. Its
        // centre is the screen's, so rects' world corners are screen pixels, as the screenshots need.
        GameObject canvas = s_Canvas = Add(null, "Canvas", typeof(CanvasScaler));
        canvas.SetActive(false);
        canvas.transform.position = new Vector3(960, 540, 0);
        CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);

        // Home: the title text over a video, masked, on a background; the text shows once the video plays.
        GameObject home = Add(canvas, "HomePanel");
        GameObject video = Add(Add(home, "TitleBackground", typeof(FixupTitleBG)), "VideoTitle", typeof(FixupVideoTitle));
        GameObject title = Add(video, "Title", typeof(TextMeshProUGUI), typeof(EnableTextOnVideoStart), typeof(Mask));
        title.GetComponent<TMP_Text>().text = "SnapCrypt";
        Add(title, "SubMesh", typeof(TMP_SubMeshUI));
        Add(title, "Video", typeof(MediaPlayer));
        Buttons(home, "OnGotoMakeSecretPanel", "OnGotoFileBrowser true");
        Add(home, "m_BuyButton", typeof(Button));

        GameObject create = Panel("m_CreateSecretPanel");
        Field(create, "m_EnterPasswordInputField[eCREATE]");
        Buttons(create, "OnGotoScrollingInputPanel", "OnGotoWebCamPanel", "OnGotoFileBrowser true");
        GameObject file = Buttons(create, "OnGotoFileBrowser false");
        Add(file, "m_CreateSecretFileButtonDefaultImage", typeof(Image));
        Add(file, "m_CreateSecretFileButtonLockImage", typeof(Image));

        GameObject input = Panel("m_ScrollingInputPanel");
        Add(Size(Add(input, "InputArea"), 1600, 600), "m_InputFieldMainEntry", typeof(TMP_InputField));
        Add(input, "m_WriteTextDoneButton", typeof(Button));

        GameObject chosen = Panel("m_SecretChosenPanel");
        Thumbnail(chosen, "m_SecretThumbnail");
        Add(chosen, "m_ExtensionText[eCREATE]", typeof(Text));
        Buttons(chosen, "OnThumbnailPressed", "OnGotoWebCamPanel", "OnGotoFileBrowser true");

        // SnapCrypt takes the camera controller's parent for the camera panel, which
        // opens over the create and secret-chosen panels.
        GameObject camera = Panel("CameraPanel");
        Add(camera, "m_DeviceCameraController", typeof(DeviceCameraController));
        Add(camera, "_cameraOrientation[Unknown]", typeof(RawImage), typeof(FitToScreenRaw));
        Buttons(camera, "TakePhoto", "SwitchCameras");

        GameObject saveCreated = Panel("m_SaveSecretCreatedPanel");
        Thumbnail(saveCreated, "m_FinalImageThumbnail[eCREATE]");
        Add(saveCreated, "m_FilenameTitleText", typeof(TextMeshProUGUI));
        Field(saveCreated, "m_OutputFileNameInputField[eCREATE]");
        Add(saveCreated, "m_FileNameValidationTexts[eCREATE]", typeof(TextMeshProUGUI));
        Add(saveCreated, "m_FormatExplainedText", typeof(TextMeshProUGUI));
        Add(saveCreated, "m_SaveImageButtons[eCREATE]", typeof(Button));

        GameObject reveal = Panel("m_RevealSecretPanel");
        Field(reveal, "m_EnterPasswordInputField[eREVEAL]");
        Buttons(reveal, "OnRevealPasswordChosen");

        GameObject saveRevealed = Panel("m_SaveSecretRevealedPanel");
        Thumbnail(saveRevealed, "m_FinalImageThumbnail[eREVEAL]");
        Add(saveRevealed, "m_ExtensionText[eREVEAL]", typeof(Text));
        Field(saveRevealed, "m_OutputFileNameInputField[eREVEAL]");
        Add(saveRevealed, "m_FileNameValidationTexts[eREVEAL]", typeof(TextMeshProUGUI));
        GameObject save = Add(saveRevealed, "m_SaveImageButtons[eREVEAL]", typeof(Button));
        Add(save, "m_SecretRevealedSaveButtonDefaultImage", typeof(Image));
        Add(save, "m_SecretRevealedSaveButtonLockImage", typeof(Image));
        Buttons(saveRevealed, "OnThumbnailPressed");

        // The viewer's Image is fitted to the canvas each time the viewer opens, then ImageZoom takes
        // that size as its smallest; resizing is left to ImageZoom.
        GameObject viewer = Add(Panel("m_ImageViewerPanel"), "_imageViewerOrientation[Unknown]", typeof(Image), typeof(FitToScreen), typeof(ImageZoom));
        viewer.GetComponent<FitToScreen>().UpdateOnDimensionsChange = false;
        viewer.GetComponent<ImageZoom>().m_CanvasScaler = scaler;

        GameObject scroll = Add(Panel("m_TextViewerPanel"), "ScrollRectNoScale", typeof(ScrollRectNoScale));
        Add(Size(scroll, 1600, 800), "m_TextViewerPanelText", typeof(TextMeshProUGUI));

        Panel("m_ProcessingFilePanel");
        Panel("m_ProcessingSavePanel");
        Panel("m_ProcessingRevealPanel");

        GameObject done = Panel("m_MakeSecretCompletePanel");
        Add(done, "m_SaveResultTitleText", typeof(TextMeshProUGUI));
        Add(done, "m_FinalImagePathText", typeof(Text));
        Buttons(Add(done, "m_MakeSecretCompletePanel_1Button"), "OnGotoHome");
        Buttons(Add(done, "m_MakeSecretCompletePanel_2Buttons"), "OnSendEmail", "OnGotoHome");

        Buttons(Panel("m_BuyPanel"), "OnBuyUpgrade");

        GameObject error = Panel("m_ErrorPanel");
        Add(error, "m_ErrorPanelTitleText", typeof(TextMeshProUGUI));
        Add(error, "m_ErrorText", typeof(TextMeshProUGUI));
        Buttons(error, "OnGotoHome");

        GameObject failed = Panel("m_FailedAuthorisationPanel");
        Add(failed, "m_FailedAuthorisationText", typeof(TextMeshProUGUI));
        Buttons(failed, "OnGotoHome");

        Add(canvas, "m_LoadingAnim", typeof(LoadingAnim)).SetActive(false);

        GameObject root = new GameObject("SnapCrypt");
        root.SetActive(false);
        Purchaser purchaser = root.AddComponent<Purchaser>();
        SnapCrypt app = root.AddComponent<SnapCrypt>();
        AssignFields(app);
        app.m_Purchaser = purchaser;
        app.m_CanvasScaler = scaler;
        // The icon for a secret that is a file: a blank placeholder.
        app.m_DataFileTexture = new Texture2D(128, 128);

        foreach (InputField field in app.m_EnterPasswordInputField) field.onValueChanged.AddListener(_ => app.OnPasswordEdit());
        foreach (InputField field in app.m_OutputFileNameInputField) field.onValueChanged.AddListener(_ => app.OnSaveFileNameEdit());
        app.m_InputFieldMainEntry.onValueChanged.AddListener(_ => app.OnInputValueChanged());
        foreach (GameObject go in s_Objects)
            if (go.GetComponent<Button>() is Button button)
                Wire(app, button, s_FieldCommands.TryGetValue(go.name.Split('[')[0], out string command) ? command : go.name);

        canvas.SetActive(true);
        root.SetActive(true);
        Commands.Settle();
        return app;
    }

    /// <summary>
    /// Sets each public field of SnapCrypt to the object named after it (or its component of the
    /// field's type); an array gets the objects named after it plus an index, in the order made.
    /// </summary>
    static void AssignFields(SnapCrypt app)
    {
        foreach (FieldInfo f in typeof(SnapCrypt).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            List<GameObject> found = s_Objects.FindAll(go => f.FieldType.IsArray ? go.name.StartsWith(f.Name + "[") : go.name == f.Name);
            if (found.Count == 0) continue;
            object[] values = found.ConvertAll(go => type == typeof(GameObject) ? (object)go : go.GetComponent(type)).ToArray();
            if (!f.FieldType.IsArray)
            {
                f.SetValue(app, values[0]);
                continue;
            }
            Array array = Array.CreateInstance(type, values.Length);
            Array.Copy(values, array, values.Length);
            f.SetValue(app, array);
        }
    }

    // The button's onClick calls the command's method of SnapCrypt with the command's argument.
    static void Wire(SnapCrypt app, Button button, string command)
    {
        string[] words = command.Split(' ');
        MethodInfo method = typeof(SnapCrypt).GetMethod(words[0]);
        object[] args = Array.ConvertAll(method.GetParameters(), p => Convert.ChangeType(words[p.Position + 1], p.ParameterType, CultureInfo.InvariantCulture));
        button.onClick.AddListener(() => method.Invoke(app, BindingFlags.DoNotWrapExceptions, null, args, null));
        s_Commands[button] = command;
    }

    /// <summary>The topmost panel: the last active child of the canvas; it covers those below it.</summary>
    public static Transform TopPanel() => Children(s_Canvas.transform).Last();

    /// <summary>An active, enabled, interactable button on the topmost panel that runs command, or null.</summary>
    public static Button ButtonOnTop(string command) =>
        Array.Find(TopPanel().GetComponentsInChildren<Button>(), b => b.enabled && b.interactable
            && string.Equals(s_Commands.GetValueOrDefault(b), command, StringComparison.OrdinalIgnoreCase));

    static GameObject Add(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        foreach (Type t in components) go.AddComponent(t);
        s_Objects.Add(go);
        return go;
    }

    static GameObject Size(GameObject go, float width, float height)
    {
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    static GameObject Panel(string name)
    {
        GameObject panel = Add(s_Canvas, name);
        panel.SetActive(false);
        return panel;
    }

    // An InputField with its text child, which SnapCrypt's OnPasswordEdit writes to.
    static void Field(GameObject parent, string name) => Add(Add(parent, name, typeof(InputField)), "Text", typeof(Text));

    // ApplyThumbnail fits a thumbnail into its parent's rect.
    static void Thumbnail(GameObject parent, string name) => Add(Size(Add(parent, "Frame"), 400, 400), name, typeof(Image));

    static GameObject Buttons(GameObject parent, params string[] commands)
    {
        GameObject last = null;
        foreach (string command in commands) last = Add(parent, command, typeof(Button));
        return last;
    }

    /// <summary>
    /// What the screen shows: a line for each active panel, bottom first, with what is on it: texts
    /// (name: text), fields (name: [text]), pictures (name: width x height, or the name alone when
    /// empty) and buttons (&lt;name&gt;, &lt;name off&gt; when disabled; a field's button with its
    /// command: &lt;name: command&gt;).
    /// </summary>
    public static string Print()
    {
        var sb = new StringBuilder();
        foreach (Transform panel in Children(s_Canvas.transform))
        {
            var items = new List<string>();
            Describe(panel, items);
            sb.Append("[panel ").Append(panel.name).Append(']');
            if (items.Count > 0) sb.Append(' ').Append(string.Join(" | ", items));
            sb.AppendLine();
        }
        return sb.ToString();
    }

    static void Describe(Transform parent, List<string> items)
    {
        foreach (Transform t in Children(parent))
        {
            GameObject go = t.gameObject;
            string n = go.name;
            if (go.GetComponent<InputField>() is InputField field) { items.Add(n + ": [" + field.text + "]"); continue; }
            if (go.GetComponent<TMP_InputField>() is TMP_InputField tmpField) items.Add(n + ": [" + tmpField.text + "]");
            else if (go.GetComponent<TMP_Text>() is TMP_Text tmp && tmp.enabled && tmp.text != "") items.Add(n + ": " + tmp.text.Replace("\n", "\\n"));
            else if (go.GetComponent<Text>() is Text text && text.text != "") items.Add(n + ": " + text.text.Replace("\n", "\\n"));
            else if (go.GetComponent<Image>() is Image image) items.Add(image.sprite != null ? n + ": " + SizeOf(t) : n);
            else if (go.GetComponent<RawImage>() != null) items.Add(n + ": " + SizeOf(t));
            else if (go.GetComponent<Button>() is Button button)
                items.Add("<" + n + (s_Commands[button] != n ? ": " + s_Commands[button] : "") + (button.interactable ? ">" : " off>"));
            Describe(t, items);
        }
    }

    static IEnumerable<Transform> Children(Transform t)
    {
        for (int i = 0; i < t.childCount; ++i)
            if (t.GetChild(i).gameObject.activeInHierarchy) yield return t.GetChild(i);
    }

    static string SizeOf(Transform t)
    {
        Vector2 size = ((RectTransform)t).sizeDelta;
        return Mathf.RoundToInt(size.x).ToString(CultureInfo.InvariantCulture) + "x" + Mathf.RoundToInt(size.y).ToString(CultureInfo.InvariantCulture);
    }
}
