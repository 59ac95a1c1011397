using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Tango;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>How the host starts the game (the command line).</summary>
public class HostOptions
{
    public string DataDir;
    public int AutoStart;
    public bool Editor;
    public bool Shooter;
    public bool Sandbox;
}

/// <summary>
/// Plays the Unity player's part: loads the game's scenes, runs the frame loop at 30 frames a second of game time and
/// turns the player's commands into pointer, key, pose and orientation changes.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// Every frame advances game time by this fixed step, however long the frame really takes;
    /// "wait" turns seconds into frames with it.
    /// </summary>
    public const float kFrameTime = 1f / 30f;
    /// <summary>
    /// At 30 frames a second this is 10 seconds of game time; Start returns after that even if the
    /// game never reached its first overlay, and it reports no error.
    /// </summary>
    const int kMaxStartFrames = 300;

    /// <summary>
    /// Keeps FollowCamera from being added to the update hooks more than once across repeated
    /// starts.
    /// </summary>
    static bool s_hooked;
    /// <summary>
    /// Filled on the first reset only; each later reset puts these values back.
    /// </summary>
    static Dictionary<System.Reflection.FieldInfo, object> s_initialStatics;

    /// <summary>Starts the game afresh: loads "Main" (which brings "MainUI") and runs until the first overlay is shown.</summary>
    public static string Start(HostOptions options)
    {
        // The engine loop and the game's statics are reset before anything is set up, and the
        // pointer is lifted, so no state or press carries over from a previous run.
        EngineLoop.Reset();
        ResetGameStatics();
        EventSystem.HostPointer(false, Vector2.zero);
        if (!s_hooked)
        {
            s_hooked = true;
            EngineLoop.AddUpdateHook(FollowCamera);
        }
        // Without a data dir, saves go under "./save".
        Application.HostSetPersistentDataPath(options.DataDir ?? "./save");
        AndroidHelper.HostSetIntExtra("autoStart", options.AutoStart);
        Application.HostSetEditor(options.Editor);
        // Shooter and sandbox starts take effect only together with Editor.
        MainUIScene.s_startInShooterMode = options.Editor && options.Shooter;
        MainUIScene.s_startInSandboxMode = options.Editor && options.Sandbox;
        SceneManager.HostRegisterScene("Main", MainScene.Build);
        SceneManager.HostRegisterScene("MainUI", MainUIScene.Build);
        return Capture(delegate
        {
            // Built inside Capture, before the scene load, so their log lines and errors are part
            // of what Start returns and the scene builders find them ready.
            Prefabs.Build();
            SceneManager.LoadScene("Main");
            // The loop ends as soon as Started() holds, or after kMaxStartFrames frames.
            for (int i = 0; i < kMaxStartFrames && !Started(); i++)
            {
                Frame();
            }
        });
    }

    /// <summary>A fresh process for the game's own static state: singletons to null, static collections (the event
    /// bus, the world object registry, resource producers) emptied, other statics back to their first values.</summary>
    static void ResetGameStatics()
    {
        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        // Whichever call comes first records the values as they are at that moment. Later calls
        // only restore what was recorded then.
        bool first = s_initialStatics == null;
        if (first)
        {
            s_initialStatics = new Dictionary<System.Reflection.FieldInfo, object>();
        }
        foreach (Type type in typeof(Game).Assembly.GetTypes())
        {
            // Static fields of an open generic type cannot be read without type arguments, so
            // GetValue would throw on them.
            if (type.IsGenericTypeDefinition)
            {
                continue;
            }
            foreach (System.Reflection.FieldInfo field in type.GetFields(flags))
            {
                // Constants have no storage to reset. Each field is handled only under the type
                // that declares it.
                if (field.IsLiteral || field.DeclaringType != type)
                {
                    continue;
                }
                object value = field.GetValue(null);
                // Dictionaries and lists are emptied in place on every call, the first included
                // and readonly ones too. Arrays are IList but fixed size, and IList.Clear throws
                // on them, so they fall through.
                if (value is System.Collections.IDictionary)
                {
                    ((System.Collections.IDictionary)value).Clear();
                }
                else if (value is System.Collections.IList && !(value is Array))
                {
                    ((System.Collections.IList)value).Clear();
                }
                else if (field.IsInitOnly)
                {
                    // Readonly fields that are not collections keep their current value.
                    continue;
                }
                else if (first)
                {
                    // Only value types and strings are recorded as they are. Any other reference
                    // (singletons, arrays, objects) is recorded as null, so later resets null it.
                    // A collection field that was null on the first call is recorded as null too.
                    s_initialStatics[field] = field.FieldType.IsValueType || value is string ? value : null;
                }
                else if (s_initialStatics.ContainsKey(field))
                {
                    // Collections and readonly fields are never recorded, so this restores only
                    // the plain fields seen on the first call.
                    field.SetValue(null, s_initialStatics[field]);
                }
            }
        }
    }

    /// <summary>True once the first overlay (or, on an auto start, the HUD) is shown and no overlay still moves.</summary>
    static bool Started()
    {
        UIManager ui = UIManager.Instance;
        if (ui == null)
        {
            return false;
        }
        // Any overlay still moving holds the start back, even when the current one is already
        // shown.
        foreach (BaseUIOverlay overlay in UnityEngine.Object.FindObjectsOfType<BaseUIOverlay>())
        {
            if (overlay.IsTransitioning)
            {
                return false;
            }
        }
        // An auto start skips the overlays, so a started game with the HUD shown also counts.
        return (ui.CurrentOverlay != null && ui.CurrentOverlay.IsShown) || (Game.Instance != null && Game.Instance.GameStarted && ui.m_hudGroup.IsShown);
    }

    public static void Frame()
    {
        EngineLoop.RunFrame(kFrameTime);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Frame();
        }
    }

    /// <summary>Off the editor nothing moves the camera-space rig (hands, bubbles line) after the camera: the device's
    /// frame does it, as InEditorCameraPoseController does in the editor.</summary>
    static void FollowCamera(float deltaTime)
    {
        UIManager ui = UIManager.Instance;
        Camera cam = Camera.main;
        // In the editor, InEditorCameraPoseController moves the rig. Nothing is done until the UI,
        // the main camera and the swapper all exist.
        if (Application.isEditor || ui == null || cam == null || ui.m_cameraSpaceOrientationSwapper == null)
        {
            return;
        }
        Transform rig = ui.m_cameraSpaceOrientationSwapper.transform;
        // The second argument is the angle in degrees between the rig and the camera.
        ui.m_cameraSpaceOrientationSwapper.LerpToPose(cam.transform, Quaternion.Angle(rig.rotation, cam.transform.rotation));
    }

    static string Capture(Action action)
    {
        // The game's Console output during the action is collected and returned. The console is
        // put back in finally, even when the action throws.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        catch (Exception e)
        {
            // An exception ends the action but not the host. It becomes one "Error:" line with
            // only the type name and message, after the log so far.
            output.WriteLine("Error: " + e.GetType().Name + ": " + e.Message);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Runs one player command; returns the game's log lines during it and what the command shows.</summary>
    public static string Execute(string commandLine)
    {
        // Null separators split on any whitespace. Null, blank and "#" lines do nothing and return
        // "".
        string[] words = (commandLine ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return "";
        }
        StringBuilder shown = new StringBuilder();
        string log = Capture(delegate { Run(words, shown); });
        // The log comes first, then what the command shows.
        return log + shown;
    }

    static float F(string[] words, int index)
    {
        // Invariant culture, so "0.5" parses the same on any locale. A bad number or a missing
        // word throws, and Capture turns that into an "Error:" line.
        return float.Parse(words[index], CultureInfo.InvariantCulture);
    }

    static void Run(string[] w, StringBuilder shown)
    {
        switch (w[0])
        {
            case "frames": Frames(int.Parse(w[1])); break;
            // Float error could push a whole second just over 30 frames and add one. The 0.001
            // keeps 1 s at 30 frames and 0.5 s at 15. Any other fraction still rounds up, and 0 s
            // runs no frame.
            case "wait": Frames(Mathf.CeilToInt(F(w, 1) / kFrameTime - 0.001f)); break;
            case "tap": Tap(new Vector3(F(w, 1), F(w, 2), 0f)); break;
            // "press" and "move" do the same thing: the pointer held down at the point for one
            // frame.
            case "press": Pointer(true, new Vector3(F(w, 1), F(w, 2), 0f)); Frame(); break;
            case "move": Pointer(true, new Vector3(F(w, 1), F(w, 2), 0f)); Frame(); break;
            // Lifts the pointer where it last was.
            case "release": Pointer(false, Input.mousePosition); Frame(); break;
            case "click": Click(Rest(w, 1), shown); break;
            case "type": Type(w[1], Rest(w, 2), shown); break;
            case "look": Look(new Vector3(F(w, 1), F(w, 2), F(w, 3)), F(w, 4), F(w, 5)); Frame(); break;
            // Escape down for one frame, then up for one, so the game sees both edges.
            case "back": Input.HostSetKey(KeyCode.Escape, true); Frame(); Input.HostSetKey(KeyCode.Escape, false); Frame(); break;
            // Any word but "portrait" gives landscape left.
            case "rotate": Rotate(w[1] == "portrait" ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft); break;
            // Pausing runs no frame. Resuming runs one so the game sees it.
            case "pause": Application.HostPause(true); break;
            case "resume": Application.HostPause(false); Frame(); break;
            case "screen": shown.Append(ShowScreen()); break;
            // Only prints "bye"; stopping is up to the caller.
            case "quit": shown.AppendLine("bye"); break;
            default: shown.AppendLine("unknown command: " + w[0]); break;
        }
    }

    static string Rest(string[] words, int from)
    {
        // From equal to the word count gives "", so "click" with no name looks for an empty name.
        return string.Join(" ", words, from, words.Length - from);
    }

    static void Pointer(bool pressed, Vector3 position)
    {
        // Both are set, so game code reading Input and the UI's pointer events see the same
        // finger.
        Input.HostSetPointer(pressed, position);
        EventSystem.HostPointer(pressed, position);
    }

    /// <summary>Finger down for one frame, up for one frame: a tap (under PlayerInputManager.m_tapThresholdTime).</summary>
    public static void Tap(Vector3 position)
    {
        Pointer(true, position);
        Frame();
        Pointer(false, position);
        Frame();
    }

    /// <summary>The active object with that name (or a UI element labelled so): a UI element's screen rect, or a world
    /// object's screen point; null if none is on screen.</summary>
    public static Vector3? Find(string name)
    {
        Transform found = null;
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
        {
            // Copies made from a prefab carry the "(Clone)" suffix. A UI element counts when its
            // position lies on screen, a world object when it projects into view.
            if ((go.name == name || go.name == name + "(Clone)") && (go.transform is RectTransform ? OnScreen(go.transform.position) : ScreenPoint(go.transform) != null))
            {
                found = go.transform;
                if (go.transform is RectTransform)
                {
                    // The first UI match wins. A world match keeps the search going, so a later UI
                    // match replaces it; otherwise the last world match is used.
                    break;
                }
            }
        }
        if (found == null)
        {
            // Labels are tried only when nothing has that name. The label's parent (the button) is
            // the target, and the last match wins.
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (text.text == name && text.transform.parent is RectTransform && OnScreen(text.transform.parent.position))
                {
                    found = text.transform.parent;
                }
            }
        }
        if (found == null)
        {
            return null;
        }
        if (found is RectTransform)
        {
            // A UI element's world position is used directly as screen pixels.
            return found.position;
        }
        return ScreenPoint(found);
    }

    /// <summary>Where a world object (its bounds' centre) shows on screen; null if it is not in view.</summary>
    static Vector3? ScreenPoint(Transform found)
    {
        BaseWorldObject worldObject = found.GetComponent<BaseWorldObject>();
        Vector3 point = worldObject != null ? worldObject.GetBounds().center : found.position;
        Vector3 screen = Camera.main.WorldToScreenPoint(point);
        // Points behind the camera (z not above 0) can still fall inside the screen rect, so they
        // are turned away first.
        return screen.z > 0f && OnScreen(screen) ? screen : (Vector3?)null;
    }

    static void Click(string name, StringBuilder shown)
    {
        Vector3? position = Find(name);
        if (position == null)
        {
            shown.AppendLine("nothing named " + name + " on screen");
            return;
        }
        // Depth is dropped; the tap goes to the x, y pixel.
        Tap(new Vector3(position.Value.x, position.Value.y, 0f));
    }

    static void Type(string name, string text, StringBuilder shown)
    {
        foreach (InputField field in UnityEngine.Object.FindObjectsOfType<InputField>())
        {
            if (field.name == name)
            {
                // The text is set and onEndEdit fired, as if the player had typed it and left the
                // field. Input fields are searched before dropdowns.
                field.text = text;
                field.onEndEdit.Invoke(field.text);
                return;
            }
        }
        foreach (Dropdown dropdown in UnityEngine.Object.FindObjectsOfType<Dropdown>())
        {
            if (dropdown.name == name)
            {
                // Text matching no option picks option 0, because FindIndex gives -1.
                dropdown.value = Math.Max(0, dropdown.options.FindIndex(delegate (Dropdown.OptionData o) { return o.text == text; }));
                return;
            }
        }
        shown.AppendLine("no input field named " + name);
    }

    /// <summary>The phone's pose: position and pitch/yaw in degrees (the editor's camera controller takes it too).</summary>
    public static void Look(Vector3 position, float pitch, float yaw)
    {
        // The pose never has roll.
        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
        TangoApplication.HostSetPose(position, rotation);
        TangoAccessor accessor = TangoAccessor.Instance;
        // The pose controller's fields get the pose too, when there is one.
        if (accessor != null && accessor.TangoARPoseController != null)
        {
            accessor.TangoARPoseController.m_tangoPosition = position;
            accessor.TangoARPoseController.m_tangoRotation = rotation;
        }
    }

    /// <summary>The device turns; the canvas (a screen-size rect at the screen centre) follows the screen.</summary>
    public static void Rotate(ScreenOrientation orientation)
    {
        Screen.HostSetOrientation(orientation);
        if (UIManager.Instance != null)
        {
            RectTransform canvas = UIManager.Instance.RectTransform;
            // Screen width and height are read after the orientation change, so the canvas takes
            // the new size. For example, 1080x1920 puts its centre at (540, 960).
            canvas.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
        }
        Frame();
    }

    // ---- screen ----

    static string V(Vector3 v)
    {
        // Two decimals in invariant culture, e.g. "(0.10,-0.25,1.00)".
        return string.Format(CultureInfo.InvariantCulture, "({0:0.00},{1:0.00},{2:0.00})", v.x, v.y, v.z);
    }

    static string P(Vector3 v)
    {
        // Whole pixels, x and y only.
        return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0})", v.x, v.y);
    }

    static bool OnScreen(Vector3 p)
    {
        // Edges count as on screen.
        return p.x >= 0f && p.y >= 0f && p.x <= Screen.width && p.y <= Screen.height;
    }

    /// <summary>The button's shown texts: its label, then any others (status, translation).</summary>
    static string LabelOf(Component c)
    {
        string label = "";
        foreach (Text text in c.GetComponentsInChildren<Text>())
        {
            // Empty texts are skipped. Each other text adds a space and quotes, e.g. ` "Play"
            // "Ready"`.
            label += text.text.Length > 0 ? " \"" + text.text + "\"" : "";
        }
        return label;
    }

    /// <summary>What the player sees: overlays, HUD, buttons and texts on screen, the world, inventory and hands.</summary>
    public static string ShowScreen()
    {
        StringBuilder s = new StringBuilder();
        UIManager ui = UIManager.Instance;
        s.AppendFormat(CultureInfo.InvariantCulture, "time {0:0.00}s frame {1} screen {2}x{3} {4}{5}\n", Time.time, Time.frameCount,
            Screen.width, Screen.height, Screen.orientation, Application.isEditor ? " editor" : "");
        if (ui == null)
        {
            s.AppendLine("no UI");
            return s.ToString();
        }
        BaseUIOverlay current = ui.CurrentOverlay;
        // Shown wins over transitioning.
        s.AppendLine("overlay: " + (current == null ? "none" : current.name + (current.IsShown ? " (shown)" : current.IsTransitioning ? " (transitioning)" : " (hidden)")));
        List<string> overlays = new List<string>();
        foreach (BaseUIOverlay overlay in UnityEngine.Object.FindObjectsOfType<BaseUIOverlay>())
        {
            if (overlay.IsShown || overlay.IsTransitioning)
            {
                overlays.Add(overlay.name + (overlay.IsShown ? "" : " (transitioning)"));
            }
        }
        s.AppendLine("shown: " + string.Join(", ", overlays));
        s.AppendLine("hud: " + (ui.m_hudGroup.IsShown ? "shown" : "hidden") + ", menu button " + (ui.m_menuButtonGroup.IsShown ? "shown" : "hidden"));

        List<string> items = new List<string>();
        foreach (BaseButton button in UnityEngine.Object.FindObjectsOfType<BaseButton>())
        {
            // Only buttons with a screen rect are listed.
            if (button.transform is RectTransform && OnScreen(button.transform.position))
            {
                items.Add(button.name + LabelOf(button) + " " + P(button.transform.position));
            }
        }
        foreach (InputField field in UnityEngine.Object.FindObjectsOfType<InputField>())
        {
            if (OnScreen(field.transform.position))
            {
                items.Add(field.name + " [" + field.text + "] " + P(field.transform.position));
            }
        }
        s.AppendLine("buttons: " + string.Join("; ", items));
        items.Clear();
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            // Texts inside buttons are already on the buttons line.
            if (text.text.Length > 0 && text.GetComponentInParent<BaseButton>() == null && OnScreen(text.transform.position))
            {
                items.Add("\"" + text.text + "\"");
            }
        }
        foreach (RawImage image in UnityEngine.Object.FindObjectsOfType<RawImage>())
        {
            // An image with zero or negative x scale counts as hidden. Textures are listed by
            // name.
            if (image.texture != null && image.texture.name.Length > 0 && image.transform.localScale.x > 0f && OnScreen(image.transform.position))
            {
                items.Add("[" + image.texture.name + "]");
            }
        }
        s.AppendLine("texts: " + string.Join(", ", items));

        Camera cam = Camera.main;
        TangoAccessor tango = TangoAccessor.Instance;
        if (cam != null)
        {
            Vector3 e = cam.transform.eulerAngles;
            s.AppendFormat(CultureInfo.InvariantCulture, "camera: {0} pitch {1:0} yaw {2:0}\n", V(cam.transform.position), e.x, e.y);
        }
        if (tango != null)
        {
            s.AppendLine("tango: " + (tango.TangoApplication.IsServiceConnected ? "connected" : "not connected") + ", depth " + tango.m_depthCameraRate
                + ", chunks " + tango.TangoDynamicMesh.Meshes.Count + ", mesh material " + tango.TangoDynamicMesh.GetComponent<MeshRenderer>().sharedMaterial.name);
        }
        Game game = Game.Instance;
        if (game != null)
        {
            TargetingIndicator reticle = game.PlayerInputManager.m_targetingIndicator;
            s.AppendLine("game: " + (game.GameStarted ? game.m_currentGameMode.ToString() : "not started")
                + ", reticle " + (!reticle.gameObject.activeInHierarchy ? "hidden" : V(reticle.transform.position) + (reticle.TargetingIndicatorIsFloating ? " floating" : " on surface"))
                + ", world bounds " + (game.m_worldBoundsGroup.activeSelf ? "shown " + V(game.m_worldBounds.min) + "-" + V(game.m_worldBounds.max) : "hidden"));
        }
        DamageTinter tinter = UnityEngine.Object.FindObjectOfType<DamageTinter>();
        // The shooter line needs both shooter mode and a DamageTinter in the scene.
        if (game != null && game.m_currentGameMode == Game.GameMode.Shooter && tinter != null)
        {
            BaseScenarioState state = game.ScenarioManager.ActiveScenarioState;
            s.AppendLine("shooter: health " + tinter.Health + ", state " + (state != null ? state.name : "none"));
        }
        items.Clear();
        foreach (KeyValuePair<int, BaseWorldObject> entry in BaseWorldObject.AllWorldObjects)
        {
            BaseWorldObject obj = entry.Value;
            // A destroyed object left in the registry compares equal to null in Unity, so it is
            // skipped.
            if (obj == null)
            {
                continue;
            }
            string holder = obj.transform.parent != null ? " in " + obj.transform.parent.name : "";
            BasePerson person = obj as BasePerson;
            if (person != null && person.m_animator != null && person.m_animator.GetBool("Scan"))
            {
                // The scan percentage shows only while the person's "Scan" animator flag is set.
                holder += string.Format(CultureInfo.InvariantCulture, " scanning {0:0}%", person.m_scanningGearAnimator.GetFloat("ScanPercentage"));
            }
            items.Add("#" + entry.Key + " " + obj.name + " " + V(obj.transform.position) + (obj.HasBeenPlaced ? " placed" : "") + holder
                + string.Format(CultureInfo.InvariantCulture, " size {0:0.00}", obj.transform.lossyScale.x) + (obj.GetComponent<Spin>() != null ? " spinning" : ""));
        }
        s.AppendLine("world objects: " + string.Join("; ", items));
        items.Clear();
        foreach (TextBubble bubble in UnityEngine.Object.FindObjectsOfType<TextBubble>())
        {
            Material material = bubble.m_renderer != null ? bubble.m_renderer.sharedMaterial : null;
            // The bubble's texture name is shown. With no texture, the material's name is shown,
            // without the suffix Unity adds to per-renderer copies.
            string content = material == null ? "" : material.mainTexture != null ? material.mainTexture.name : material.name.Replace(" (Instance)", "");
            items.Add(bubble.name + " \"" + content + "\"");
        }
        s.AppendLine("bubbles: " + string.Join("; ", items));
        items.Clear();
        foreach (KeyValuePair<int, InventoryEntry> entry in ui.m_inventory.InventoryEntries)
        {
            if (entry.Value != null && entry.Value.Data != null)
            {
                items.Add(entry.Value.Data.m_displayName + " x" + entry.Value.m_amount);
            }
        }
        s.AppendLine("inventory: " + string.Join(", ", items));
        items.Clear();
        foreach (MagicHand hand in ui.m_cameraSpaceOrientationSwapper.m_magicHands)
        {
            items.Add(hand.name + (hand.Target != null ? " holds " + hand.Target.name : " empty") + (hand.ActiveEquipment != null ? " with " + hand.ActiveEquipment.name : "") + (hand.IsAnimating ? " (moving)" : ""));
        }
        s.AppendLine("hands: " + string.Join(", ", items));
        return s.ToString();
    }
}
