/*
 * A command-line host for the game. It parses arguments, sets the data path, platform and server
 * settings, loads the first scene, then reads commands from stdin. Each command runs through Run,
 * and Settle then runs frames until the screen is quiet. Settle compares texts with mm:ss clocks
 * masked, together with alphas and pending network work, and gives up after 60 game seconds. It
 * prints the final screen, first listing texts that appeared and vanished along the way. Screen,
 * Look and Find all walk EngineHost.allObjects in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host: plays Unity's part. Builds the scenes in code, runs frames, prints the screen after
/// each command read from stdin (click, type, key, wait, load, quit).
/// </summary>
public static class Program
{
    /// <summary>Seconds the screen must stay unchanged before it is printed and the next command read (--quiet).</summary>
    public static float quietSeconds = 1.25f;
    /// <summary>
    /// Caps the game time Settle may run, so a screen that never goes quiet still gets printed.
    /// </summary>
    const float MaxSettleSeconds = 60f;

    public static int Main(string[] args)
    {
        string server = "http://127.0.0.1:5080", data = ".data", url = null, scene = "TitleScreen";
        // Arguments are read in pairs. A trailing unpaired argument becomes "" and hits the
        // default branch: a lone --scene prints "unknown argument --scene" and exits with 2.
        for (int i = 0; i < args.Length; i += 2)
        {
            switch (i + 1 < args.Length ? args[i] : "")
            {
                case "--server": server = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                case "--url": url = args[i + 1]; break;
                case "--scene": scene = args[i + 1]; break;
                // Invariant culture makes "1.5" parse the same in every locale.
                case "--quiet": quietSeconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
                // The enum name is matched case-insensitively; an unknown name makes Enum.Parse
                // throw.
                case "--platform": Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1], true); break;
                default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
            }
        }

        // The data directory is made absolute and created if missing.
        Application.persistentDataPath = Path.GetFullPath(data);
        Directory.CreateDirectory(Application.persistentDataPath);
        if (url != null)
        {
            Application.absoluteURL = url;
        }
        // The trailing slash is stripped so that server + "/" in PointSettingsAt ends in exactly
        // one slash.
        PointSettingsAt(server.TrimEnd('/'));

        // Every log message is echoed to stdout through OnLog.
        Application.logMessageReceived += OnLog;
        // The error reporter starts with the game: it resends reports saved by earlier runs.
        _ = SCErrorReporter.instance;
        // Scenes must be registered before the first LoadScene.
        Scenes.RegisterAll();

        EngineHost.LoadScene(scene);
        // Prints the starting screen before any command is read.
        Settle();

        string line;
        // The loop ends on a quit request, at the end of input, or when Run returns false.
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped with no echo and no Settle.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            if (!Run(line))
            {
                break;
            }
            Settle();
        }
        return 0;
    }

    /// <summary>Points the game's host settings at the metrics server stand-in and this machine.</summary>
    static void PointSettingsAt(string server)
    {
        // new Uri throws if the server argument is not a valid absolute URI.
        Uri uri = new Uri(server);
        SCAPI.serverUrl = server;
        // The error reporter's address reuses the server's scheme, host and port.
        SCErrorReporter.dsn = string.Format("{0}://public:secret@{1}:{2}/1", uri.Scheme, uri.Host, uri.Port);
        GameCommon.ConnectivityChecker.CAPTIVE_PORTAL_TEST_URI = server + "/";
        // The connectivity checks are aimed at the local machine.
        GameCommon.ConnectivityChecker.DNS_TEST_HOST = "localhost";
        GameCommon.ConnectivityChecker.PING_TEST_HOSTS = new[] { "127.0.0.1", "localhost" };
    }

    /// <summary>Runs one command; false ends the run.</summary>
    public static bool Run(string line)
    {
        // The line is split into the command word and everything after it. Because Main passes a
        // trimmed, non-empty line, parts[0] always exists; the remainder is trimmed again.
        string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        switch (parts[0])
        {
            case "quit":
                return false;
            case "click":
                // Find also requires the button to be active.
                Button button = Find<Button>(rest, b => b.interactable);
                if (button == null)
                {
                    // A failed lookup returns true, so the run goes on and Main still settles and
                    // prints.
                    Console.WriteLine("no active, interactable button \"" + rest + "\"");
                    return true;
                }
                // Invokes the button's listeners directly, with no pointer events.
                button.onClick.Invoke();
                break;
            case "type":
                // Only the first space separates the field from the text. "type Name two words"
                // sets field Name to "two words"; with no text the field is cleared.
                string[] nameAndText = rest.Split(' ', 2);
                InputField field = Find<InputField>(nameAndText[0], f => f.interactable && !f.readOnly);
                if (field == null)
                {
                    Console.WriteLine("no active, editable input field \"" + nameAndText[0] + "\"");
                    return true;
                }
                field.text = nameAndText.Length > 1 ? nameAndText[1] : string.Empty;
                break;
            case "key":
                List<KeyCode> keys = new List<KeyCode>();
                // All names are parsed before any key is pressed, so one unknown name cancels the
                // whole command.
                foreach (string name in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!Enum.TryParse(name, true, out KeyCode key))
                    {
                        Console.WriteLine("unknown KeyCode \"" + name + "\"");
                        return true;
                    }
                    keys.Add(key);
                }
                // All the listed keys are passed together in one call.
                EngineHost.PressKeys(keys.ToArray());
                break;
            case "wait":
                if (!float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                {
                    Console.WriteLine("wait <seconds>");
                    return true;
                }
                EngineHost.RunSeconds(seconds);
                break;
            case "load":
                EngineHost.LoadScene(rest);
                break;
            default:
                Console.WriteLine("commands: click <button>, type <field> <text>, key <KeyCode>..., wait <seconds>, load <Scene>, quit");
                return true;
        }
        // A command that led the game to request quit also ends the loop.
        return !EngineHost.quitRequested;
    }

    /// <summary>Runs frames until the screen is unchanged for quietSeconds with no network work pending, then prints it and returns what it printed.</summary>
    public static string Settle()
    {
        string screen = Screen(), look = Look(), first = screen;
        List<string> passing = new List<string>();
        float quietSince = Time.time, start = Time.time;
        while (!EngineHost.quitRequested && Time.time - start < MaxSettleSeconds)
        {
            EngineHost.RunFrame();
            string now = Screen(), nowLook = Look();
            // Clocks are masked before comparing, so a ticking countdown alone does not reset the
            // quiet timer.
            bool changed = Clockless(now) != Clockless(screen);
            screen = now;
            // Any text change, alpha change or pending network request restarts the quiet period.
            if (changed || nowLook != look || EngineHost.pendingCount > 0)
            {
                if (changed)
                {
                    // Each newly seen line is recorded once. Lines starting with "[", such as the
                    // button row, are left out.
                    foreach (string text in Clockless(now).Split(Environment.NewLine))
                    {
                        if (!text.StartsWith("[") && !passing.Contains(text))
                        {
                            passing.Add(text);
                        }
                    }
                }
                look = nowLook;
                quietSince = Time.time;
            }
            else if (Time.time - quietSince >= quietSeconds)
            {
                // Leaves only after quietSeconds of game time with nothing changing.
                break;
            }
        }
        // texts shown and gone again while the game ran
        List<string> kept = new List<string>(Clockless(first).Split(Environment.NewLine));
        kept.AddRange(Clockless(screen).Split(Environment.NewLine));
        StringBuilder printed = new StringBuilder();
        foreach (string text in passing)
        {
            if (text.Length > 0 && !kept.Contains(text))
            {
                printed.AppendLine("~ " + text);
            }
        }
        // The header shows the active scene's name and the game time to two decimals.
        printed.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "== {0} t={1:0.00} ==", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, Time.time));
        printed.Append(screen);
        Console.Write(printed);
        return printed.ToString();
    }

    /// <summary>The screen with mm:ss clocks masked: a countdown ticking alone is not activity.</summary>
    static string Clockless(string screen)
    {
        // Exactly two digits on each side are masked: "01:59" becomes "mm:ss", but "1:59" is left
        // as it is.
        return System.Text.RegularExpressions.Regex.Replace(screen, @"\b\d\d:\d\d\b", "mm:ss");
    }

    /// <summary>What fades change (CanvasGroup and Graphic alphas, throbs aside), so a fade counts as activity.</summary>
    static string Look()
    {
        StringBuilder look = new StringBuilder();
        foreach (GameObject go in EngineHost.allObjects)
        {
            // Inactive objects add nothing, so hiding an object counts as a change only through
            // Screen.
            if (!go.activeInHierarchy)
            {
                continue;
            }
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null)
            {
                look.Append(group.alpha).Append(' ');
            }
            Graphic graphic = go.GetComponent<Graphic>();
            // a throbbing graphic pulses for as long as it shows, so it is no activity
            if (graphic != null && graphic.enabled && go.GetComponent<GameCommon.UIAlphaThrob>() == null)
            {
                // The effective alpha is the colour's alpha times the renderer's alpha, for
                // example 0.5 × 0.5 = 0.25.
                look.Append(graphic.color.a * graphic.canvasRenderer.GetAlpha()).Append(' ');
            }
        }
        return look.ToString();
    }

    /// <summary>Active non-empty texts in hierarchy order, then the active, interactable buttons.</summary>
    static string Screen()
    {
        StringBuilder texts = new StringBuilder();
        List<string> buttons = new List<string>();
        foreach (GameObject go in EngineHost.allObjects)
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            Text text = go.GetComponent<Text>();
            // Disabled or empty texts are left out; trailing whitespace is trimmed.
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                texts.AppendLine(text.text.TrimEnd());
            }
            InputField field = go.GetComponent<InputField>();
            if (field != null && field.IsActive())
            {
                // Input fields are shown as <name: text>, with "read-only" when the field is not
                // interactable.
                texts.AppendLine("<" + go.name + ": " + field.text + (field.interactable ? "" : " | read-only") + ">");
            }
            Button button = go.GetComponent<Button>();
            if (button != null && button.IsActive() && button.interactable)
            {
                // Buttons are collected separately and printed on one row after all the texts.
                buttons.Add("[" + go.name + "]");
            }
        }
        if (buttons.Count > 0)
        {
            texts.AppendLine(string.Join(" ", buttons));
        }
        return texts.ToString();
    }

    /// <summary>First active control of type T on an object with that name that passes the test.</summary>
    static T Find<T>(string name, Func<T, bool> usable) where T : Selectable
    {
        // Returns the first match in allObjects order, so with duplicate names the earliest usable
        // one wins.
        foreach (GameObject go in EngineHost.allObjects)
        {
            T control = go.GetComponent<T>();
            if (go.name == name && control != null && control.IsActive() && usable(control))
            {
                return control;
            }
        }
        return null;
    }

    static void OnLog(string condition, string stackTrace, LogType type)
    {
        // Errors, exceptions and assertions are prefixed "error:"; everything else is "log:".
        bool error = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
        Console.WriteLine((error ? "error: " : "log: ") + condition);
        if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
        {
            // Only exceptions print their stack trace, with each line indented by two spaces.
            Console.WriteLine("  " + stackTrace.Trim().Replace("\n", "\n  "));
        }
    }
}
