using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Shock.Example
{
    /// <summary>
    /// Example host: does what the engine and the editor scene do for the game. It builds one
    /// small scene in code, calls the load methods, then runs frames of 1/60 s from commands typed
    /// one a line (see README).
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 60f;
        private const string Help = "Commands: wait S | press space|e|enter|escape|1-4 | click X Y | goto X Z | where NAME | screen | quit";

        public static void Main()
        {
            Scene.Build();
            Scene.Load();

            Console.WriteLine(Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    Run(words);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException)
                {
                    Console.WriteLine($"Cannot read '{line}': {e.Message}");
                }
            }
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private static void Run(string[] words)
        {
            switch (words[0])
            {
                case "wait":
                    for (int i = Mathf.RoundToInt(Number(words[1]) / FrameTime); i > 0; i--) Host.Step(FrameTime);
                    break;
                case "press":
                    Keyboard kb = Keyboard.current;
                    Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>
                    {
                        ["space"] = kb.spaceKey, ["e"] = kb.eKey, ["enter"] = kb.enterKey, ["escape"] = kb.escapeKey,
                        ["1"] = kb.digit1Key, ["2"] = kb.digit2Key, ["3"] = kb.digit3Key, ["4"] = kb.digit4Key
                    };
                    Host.Press(keys[words[1]]);
                    Host.Step(FrameTime);
                    break;
                case "click":
                    Host.SetMousePosition(new Vector2(Number(words[1]), Number(words[2])));
                    Host.Press(Mouse.current.leftButton);
                    Host.Step(FrameTime);
                    break;
                case "goto":
                    // What dragging the player in the editor does: the first commit has no player controller.
                    GameObject.FindWithTag("Player").transform.position = new Vector3(Number(words[1]), 0f, Number(words[2]));
                    break;
                case "where":
                    GameObject target = GameObject.Find(string.Join(" ", words.Skip(1)));
                    if (target == null)
                    {
                        Console.WriteLine("No active object of that name");
                        break;
                    }
                    Vector3 pixel = Host.WorldToScreen(target.transform.position);
                    Console.WriteLine($"{target.name}: world {target.transform.position}, screen {pixel.x:F0} {pixel.y:F0}");
                    break;
                case "screen":
                    foreach (string text in Host.GuiDraws.Where(d => d.kind == "Label" && !string.IsNullOrEmpty(d.text)).Select(d => d.text).Distinct())
                    {
                        Console.WriteLine($"  [gui] {text.Replace("\n", " ")}");
                    }
                    foreach (TextMeshProUGUI label in Host.FindAll<TextMeshProUGUI>())
                    {
                        CanvasGroup group = label.GetComponentInParent<CanvasGroup>();
                        if (string.IsNullOrEmpty(label.text) || (group != null && group.alpha <= 0.01f)) continue;
                        Console.WriteLine($"  [{label.transform.parent?.name ?? label.name}] {label.text}");
                    }
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }
    }
}
