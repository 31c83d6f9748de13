using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: builds SnapCrypt's scene and runs it from commands typed one a line, printing the
/// screen after each. It ends at the end of input or when the app quits.
/// </summary>
public static class Program
{
    static void Main()
    {
        Scene.Build();
        // Piped input is not shown by the terminal, so each command is echoed before its screen.
        Commands.Loop(Console.In, Console.Out, Console.IsInputRedirected);
    }
}

/// <summary>
/// The commands, as the app's buttons, fields and keys call it:
///   METHOD [ARG]     presses the button on the topmost panel that runs that method of SnapCrypt
///                    with that argument, e.g. OnGotoFileBrowser true, OnSavePressed
///   type NAME TEXT   types TEXT into the field named NAME on the topmost panel (it fires the field's change)
///   key KEY          presses a key for one frame (key Escape is the back key)
///   scroll N         turns the mouse wheel by N for one frame
/// The file dialog reads the chosen file's path from the next input line.
/// </summary>
public static class Commands
{
    public static void Loop(TextReader input, TextWriter output, bool echo)
    {
        output.Write(Scene.Print());
        string line;
        while (!Application.QuitRequested && (line = input.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            if (echo) output.WriteLine("> " + line);
            string error = Run(line);
            if (error != null) output.WriteLine(error);
            output.Write(Scene.Print());
        }
    }

    /// <summary>Runs one command, then the frames it needs. Returns what went wrong, or null.</summary>
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        string error = words[0] switch
        {
            "type" => Type(line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)),
            "key" when words.Length == 2 && Enum.TryParse(words[1], out KeyCode key) => Do(() => Input.SimulateKeyDown(key)),
            "scroll" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y) => Do(() => Input.SimulateScroll(y)),
            "key" or "scroll" => "usage: key KEY, scroll N",
            _ => Press(string.Join(' ', words)),
        };
        Settle();
        return error;
    }

    /// <summary>
    /// One frame to hand over input and run Update, frames until no coroutine is left, then one more
    /// so Update shows what the coroutines asked for.
    /// </summary>
    public static void Settle()
    {
        EngineLoop.RunFrame();
        EngineLoop.RunUntilIdle(100000);
        EngineLoop.RunFrame();
    }

    static string Do(Action action)
    {
        action();
        return null;
    }

    static string Type(string[] words)
    {
        GameObject go = words.Length > 1 ? Scene.Find(words[1]) : null;
        if (go == null || !go.activeInHierarchy || !go.transform.IsChildOf(Scene.TopPanel())) return "no field on the screen named " + (words.Length > 1 ? words[1] : "");
        string text = words.Length > 2 ? words[2] : "";
        if (go.GetComponent<UnityEngine.UI.InputField>() is UnityEngine.UI.InputField field) field.text = text;
        else if (go.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField tmpField) tmpField.text = text;
        else return words[1] + " is no field";
        return null;
    }

    // Only an active, interactable button on the topmost panel can be pressed, as in the engine.
    static string Press(string command)
    {
        UnityEngine.UI.Button button = Scene.ButtonOnTop(command);
        if (button == null) return "no button on the screen runs " + command;
        try
        {
            button.onClick.Invoke();
            return null;
        }
        catch (Exception e)
        {
            return "error: " + e.Message;
        }
    }
}
