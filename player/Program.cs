// The player program: does the Unity player's part for the lobby, instance, client and bot programs.
// It makes the scene objects the code finds by name, adds the start class, runs frames until
// Application.Quit and, for the client, plays the person's part on standard input and output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

internal static class Program
{
    private static readonly ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
    private static readonly List<KeyCode> held = new List<KeyCode>();
    private static readonly Dictionary<string, Touch> fingers = new Dictionary<string, Touch>();
    private static readonly Dictionary<string, Vector2> landed = new Dictionary<string, Vector2>();
    private static readonly Dictionary<string, Vector2> moves = new Dictionary<string, Vector2>();
    private static readonly HashSet<string> lifting = new HashSet<string>();
    private static int lastFinger;
    private const int NetworkViewId = 1;
    private const int LobbyViewId = 2;

    // dotnet run --project player -- lobby|instance|client|bot [command line]. The code reads its
    // flags itself from Environment.GetCommandLineArgs(), which already holds this command line.
    private static int Main(string[] args)
    {
        string program = args.Length > 0 ? args[0] : string.Empty;
        if (program != "lobby" && program != "instance" && program != "client" && program != "bot")
        {
            Console.Error.WriteLine("usage: Player lobby|instance|client|bot [command line]");
            return 2;
        }

        // Game.csproj ships src/Assets/StreamingAssets and Resources under Assets/ next to the
        // program, where the engine stand-in looks by default; the run's own files (PlayerPrefs,
        // downloads, device id) go to run/<program> beside it unless the environment names another
        // folder. The client is the Android build, which decrypts its bundles: it reads the copy
        // that the build encrypted (tools/EncryptViews.targets).
        Default("UNITY_PERSISTENT_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "run", program));
        if (program == "client")
        {
            Default("UNITY_PLATFORM", "Android");
            Default("UNITY_STREAMING_ASSETS_PATH", Path.Combine(AppContext.BaseDirectory, "ClientStreamingAssets"));
        }
        // A run may let the game's clock go faster than the wall clock (Time.timeScale), so that
        // long timers (e.g. the lobby's unload of idle logins) come within a test's time.
        float scale;
        if (float.TryParse(Environment.GetEnvironmentVariable("UNITY_TIME_SCALE"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale) && scale > 0f)
        {
            Time.timeScale = scale;
        }
        Debug.Log("Player " + program + ": streamingAssetsPath=" + Application.streamingAssetsPath + " persistentDataPath=" + Application.persistentDataPath);

        MakeScene(program);

        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Application.Quit(); };
        if (program == "client")
        {
            Thread reader = new Thread(ReadInput) { IsBackground = true };
            reader.Start();
        }

        while (!PlayerLoop.QuitRequested)
        {
            DateTime frameStart = DateTime.UtcNow;
            string line;
            while (typed.TryDequeue(out line))
            {
                Do(line);
            }
            Input.SetTouches(new List<Touch>(fingers.Values).ToArray());
            PlayerLoop.RunFrame();
            Lift();
            foreach (KeyCode key in held)
            {
                Input.ReleaseKey(key);
            }
            held.Clear();
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            TimeSpan rest = TimeSpan.FromSeconds(1.0 / rate) - (DateTime.UtcNow - frameStart);
            if (rest > TimeSpan.Zero)
            {
                Thread.Sleep(rest);
            }
        }
        PlayerLoop.SendToAll("OnApplicationQuit");
        return 0;
    }

    private static void Default(string variable, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable)))
        {
            Environment.SetEnvironmentVariable(variable, value);
        }
    }

    // The scene of each program: the shipped view Resources/Scenes/<program> when there is one
    // (its objects appear at the end of a frame, as a loaded scene does), then the objects the code
    // looks up by name that the view lacks, then the start class.
    private static void MakeScene(string program)
    {
        TextAsset view = Resources.Load<TextAsset>("Scenes/" + program);
        if (view != null)
        {
            AssetBundle.CreateFromMemoryImmediate(view.bytes);
            UnityEngine.SceneManagement.SceneManager.LoadScene(program, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            PlayerLoop.RunFrame();
        }
        GameObject camera = Ensure("Main Camera", typeof(Camera), typeof(AudioListener));
        camera.tag = "MainCamera";
        Ensure("LoadingRoot");
        if (program == "lobby")
        {
            SceneView(Ensure("ServerLobbyManager", typeof(uLink.NetworkView), typeof(ServerLobbyManager)), LobbyViewId);
            return;
        }

        Ensure("NetworkPrototype");
        Ensure("Root");
        Ensure("SharedData", typeof(SharedGameData));
        if (program == "instance")
        {
            camera.AddComponent<uLinkStatisticsGUI>();
            SceneView(Ensure("Network", typeof(uLink.NetworkView), typeof(ServerRpcListener), typeof(ClientRpcListener)), NetworkViewId);
            Ensure("ServerStartGameManager", typeof(soldalio.raldedor.PlayServer.ServerStartGameManager));
            return;
        }

        SceneView(Ensure("Network", typeof(uLink.NetworkView), typeof(ClientRpcListener)), NetworkViewId);
        SceneView(Ensure("LobbyClient", typeof(uLink.NetworkView), typeof(LobbyRpcListener)), LobbyViewId);
        if (program == "bot")
        {
            Ensure("StartBotManager", typeof(StartBotManager));
            return;
        }

        camera.AddComponent<GameAnalytics>();
        Ensure("ObjectsPool");
        Ensure("Canvas", typeof(RectTransform), typeof(Canvas));
        Ensure("EventSystem", typeof(EventSystem));
        Ensure("StartGameManager", typeof(StartGameManager), typeof(ClientTransportManager));
    }

    // A scene view's fixed id, the same as its peer's in the other program's scene (the lobby's
    // view answers LobbyClient, the instance's Network answers the client's); scene views belong
    // to the server.
    private static void SceneView(GameObject go, int id)
    {
        go.GetComponent<uLink.NetworkView>().SetViewID(new uLink.NetworkViewID(id), uLink.NetworkPlayer.server);
    }

    // The named scene object with the given components, made or completed.
    private static GameObject Ensure(string name, params Type[] components)
    {
        GameObject go = GameObject.Find(name) ?? new GameObject(name);
        foreach (Type type in components)
        {
            if (go.GetComponent(type) == null)
            {
                go.AddComponent(type);
            }
        }
        return go;
    }

    private static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            typed.Enqueue(line);
        }
    }

    // One typed line: click <name> | type <name> <text> | key <KeyCode> | touch <name> [dx dy] | untouch <name> | screen | quit.
    private static void Do(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        GameObject target = words.Length > 1 ? FindControl(words[1]) : null;
        switch (words[0])
        {
            case "click":
                if (target == null)
                {
                    Console.WriteLine("no control " + (words.Length > 1 ? words[1] : string.Empty));
                    return;
                }
                PointerEventData data = new PointerEventData(EventSystem.current);
                Handler<IPointerDownHandler>(target)?.OnPointerDown(data);
                Handler<IPointerUpHandler>(target)?.OnPointerUp(data);
                Handler<IPointerClickHandler>(target)?.OnPointerClick(data);
                break;
            case "type":
                InputField field = target != null ? target.GetComponent<InputField>() : null;
                if (field == null)
                {
                    Console.WriteLine("no input field " + (words.Length > 1 ? words[1] : string.Empty));
                    return;
                }
                field.ActivateInputField();
                field.text = words.Length > 2 ? words[2] : string.Empty;
                field.DeactivateInputField();
                break;
            case "key":
                KeyCode key;
                if (words.Length < 2 || !Enum.TryParse(words[1], true, out key))
                {
                    Console.WriteLine("no key " + (words.Length > 1 ? words[1] : string.Empty));
                    return;
                }
                Input.PressKey(key);
                held.Add(key);
                break;
            case "touch":
            case "untouch":
                Finger(words[0] == "touch", words.Length > 1 ? words[1] : string.Empty, words.Length > 2 ? words[2] : "0 0", target);
                break;
            case "screen":
                PrintScreen();
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("commands: click <name> | type <name> <text> | key <KeyCode> | touch <name> [dx dy] | untouch <name> | screen | quit");
                break;
        }
    }

    // touch <name> [dx dy]: a finger lands on the centre of the named control's screen rect (a
    // joystick's GUITexture or a UI control), moves dx dy pixels from there in the next frame and
    // stays until untouch <name> lifts it (one finger per name, as a player holds a stick).
    private static void Finger(bool down, string name, string offset, GameObject target)
    {
        Touch finger;
        bool holding = fingers.TryGetValue(name, out finger);
        if (!down)
        {
            if (holding)
            {
                lifting.Add(name);
            }
            return;
        }
        GUITexture texture = target != null ? target.GetComponent<GUITexture>() : null;
        GuiControl control = target != null ? target.GetComponent<GuiControl>() : null;
        string[] d = offset.Split(' ');
        float dx, dy;
        if ((!holding && texture == null && control == null) || d.Length != 2 || !float.TryParse(d[0], out dx) || !float.TryParse(d[1], out dy))
        {
            Console.WriteLine("no touch control " + name);
            return;
        }
        moves[name] = new Vector2(dx, dy);
        if (!holding)
        {
            Rect rect = texture != null ? texture.pixelInset : new GuiElement(control).Rectangle;
            landed[name] = rect.center;
            fingers[name] = new Touch { fingerId = ++lastFinger, position = rect.center, phase = TouchPhase.Began, tapCount = 1 };
        }
    }

    // After a frame: a lifted finger is gone, one let go ends in the next frame (so a tap lasts a
    // frame at least), one that is not where the player holds it moves there, the others rest.
    private static void Lift()
    {
        foreach (string name in new List<string>(fingers.Keys))
        {
            Touch finger = fingers[name];
            if (finger.phase == TouchPhase.Ended)
            {
                fingers.Remove(name);
                continue;
            }
            if (lifting.Remove(name))
            {
                finger.phase = TouchPhase.Ended;
                fingers[name] = finger;
                continue;
            }
            Vector2 to = landed[name] + moves[name];
            finger.deltaPosition = to - finger.position;
            finger.phase = finger.deltaPosition != Vector2.zero ? TouchPhase.Moved : TouchPhase.Stationary;
            finger.position = to;
            fingers[name] = finger;
        }
    }

    private static string Avatar(string title, GameObject go)
    {
        Animator animator = go.GetComponent<Animator>();
        Vector3 at = go.transform.position;
        string line = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: at {1:0.0} {2:0.0} {3:0.0} heading {4:0}", title, at.x, at.y, at.z, go.transform.eulerAngles.y);
        if (animator == null)
        {
            return line;
        }
        line += string.Format(System.Globalization.CultureInfo.InvariantCulture, " Run {0} X {1:0.00} Y {2:0.00} Aim {3:0.00}",
            animator.GetBool("Run"), animator.GetFloat("X"), animator.GetFloat("Y"), animator.GetFloat("Aim"));
        foreach (string trigger in new[] { "Jump", "Shoot", "ShootAngry", "ShootSlow", "Reload", "ReloadAngry", "ReloadSpit", "ExtraAttack" })
        {
            line += animator.GetBool(trigger) ? " " + trigger : string.Empty;
        }
        return line;
    }

    // The nearest object, from the target up, that takes the event (as Unity's event system finds it).
    private static T Handler<T>(GameObject target) where T : class
    {
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            T handler = t.GetComponent<T>();
            if (handler != null)
            {
                return handler;
            }
        }
        return null;
    }

    // The open forms of the code's FormManager, each with its root (GuiForm keeps both to itself).
    private static List<GameObject> OpenForms()
    {
        List<GameObject> roots = new List<GameObject>();
        if (FormManager.Instance == null)
        {
            return roots;
        }
        PropertyInfo isOpen = typeof(GuiForm).GetProperty("IsOpen", BindingFlags.Instance | BindingFlags.NonPublic);
        PropertyInfo root = typeof(GuiForm).GetProperty("Root", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (FormType type in Enum.GetValues(typeof(FormType)))
        {
            GuiForm form = FormManager.Instance.Get(type);
            GameObject formRoot = form != null ? root.GetValue(form) as GameObject : null;
            if (formRoot != null && (bool)isOpen.GetValue(form) && !roots.Contains(formRoot))
            {
                roots.Add(formRoot);
            }
        }
        return roots;
    }

    // A visible control by name: depth first through the open forms as GuiControl.Find searches,
    // then any active object of the scene with that name. "A/B" is a B found below a visible A;
    // "A#2" is the third visible A (the frames of a list share one name).
    private static GameObject FindControl(string name)
    {
        int hash = name.IndexOf('#');
        int skip;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1).Split('/')[0], out skip))
        {
            string rest = name.Substring(hash + 1).Contains("/") ? name.Substring(name.IndexOf('/', hash)) : string.Empty;
            List<Transform> all = new List<Transform>();
            foreach (GameObject root in OpenForms())
            {
                FindAllVisible(root.transform, name.Substring(0, hash), all);
            }
            Transform found = skip < all.Count ? (rest.Length > 0 ? FindVisibleBelow(all[skip], rest.Substring(1)) : all[skip]) : null;
            return found != null ? found.gameObject : null;
        }
        foreach (GameObject root in OpenForms())
        {
            Transform found = FindVisible(root.transform, name);
            if (found != null)
            {
                return found.gameObject;
            }
        }
        return GameObject.Find(name);
    }

    private static void FindAllVisible(Transform t, string name, List<Transform> all)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        if (t.name == name)
        {
            all.Add(t);
        }
        for (int i = 0; i < t.childCount; i++)
        {
            FindAllVisible(t.GetChild(i), name, all);
        }
    }

    private static Transform FindVisible(Transform t, string name)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return null;
        }
        int slash = name.IndexOf('/');
        if (t.name == (slash < 0 ? name : name.Substring(0, slash)))
        {
            Transform below = slash < 0 ? t : FindVisibleBelow(t, name.Substring(slash + 1));
            if (below != null)
            {
                return below;
            }
        }
        return FindVisibleBelow(t, name);
    }

    private static Transform FindVisibleBelow(Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform found = FindVisible(t.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    // Each open form's name and its visible texts, each under the control that takes its clicks,
    // then its visible toggles as parent/toggle: on or off, and its bars that are not full.
    private static void PrintScreen()
    {
        List<GameObject> forms = OpenForms();
        if (forms.Count == 0)
        {
            Console.WriteLine("(no open form)");
        }
        foreach (GameObject root in forms)
        {
            Console.WriteLine("form " + root.name);
            foreach (Text text in root.GetComponentsInChildren<Text>())
            {
                if (!text.enabled)
                {
                    continue;
                }
                Component control = (Component)text.GetComponentInParent<Selectable>() ?? text.GetComponentInParent<EventTrigger>();
                string owner = control != null ? control.name : text.name;
                Console.WriteLine("  " + owner + ": " + text.text);
            }
            foreach (Toggle toggle in root.GetComponentsInChildren<Toggle>())
            {
                Console.WriteLine("  " + toggle.transform.parent.name + "/" + toggle.name + ": " + (toggle.isOn ? "on" : "off"));
            }
            // Health, a magazine or a cooldown as parent/image: fill.
            foreach (Image image in root.GetComponentsInChildren<Image>())
            {
                if (image.enabled && image.fillAmount < 1f)
                {
                    Console.WriteLine("  " + image.transform.parent.name + "/" + image.name + ": fill " + image.fillAmount.ToString("0.00"));
                }
            }
        }
        // In battle: the hero and each contender as their avatars show them (place, heading and the
        // animator's run, stick and aim values; the clips and root motion are the engine's part).
        Entity hero = IEntityManager.Instance != null ? IEntityManager.Instance.Hero : null;
        if (hero != null && hero.RpgData != null && !hero.RpgData.IsLobby)
        {
            Console.WriteLine(Avatar("hero " + hero.RpgData.PersonType, hero.gameObject));
        }
        SharedGameData shared = hero != null ? UnityEngine.Object.FindObjectOfType<SharedGameData>() : null;
        foreach (GameObject contender in shared != null ? shared.GetContenders() : new List<GameObject>())
        {
            PersonDataReceiver person = contender != null ? contender.GetComponent<PersonDataReceiver>() : null;
            if (person != null)
            {
                Console.WriteLine(Avatar("contender " + person.NickName, contender));
            }
        }
        // The loading screen (LoadingScreenControl) while its image or its connect icon shows:
        // those two (the icon "red" in a connection error) and its texts that are not empty.
        GameObject loading = GameObject.Find("LoadingCanvas");
        List<Image> shown = new List<Image>();
        foreach (Image image in loading != null ? loading.GetComponentsInChildren<Image>() : new Image[0])
        {
            if (image.enabled && (image.name == "LoadingImage" || image.name == "Connect"))
            {
                shown.Add(image);
            }
        }
        if (shown.Count > 0)
        {
            Console.WriteLine("loading " + loading.name);
            foreach (Image image in shown)
            {
                Console.WriteLine("  " + image.name + ": " + (image.color == Color.red ? "red" : "shown"));
            }
            foreach (Text text in loading.GetComponentsInChildren<Text>())
            {
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                {
                    Console.WriteLine("  " + text.name + ": " + text.text);
                }
            }
        }
        Console.Out.Flush();
    }
}
