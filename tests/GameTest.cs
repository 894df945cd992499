using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Shock.Quests;
using Shock.UI;

// The engine stand-in is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shock.Tests
{
    /// <summary>
    /// Base of the tests: a cleared world before and after each test, and the frame, input and
    /// screen helpers the tests drive the game with.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected const float Frame = 1f / 60f;

        protected GameTest()
        {
            ResetWorld();
        }

        public void Dispose()
        {
            ResetWorld();
        }

        /// <summary>
        /// Every object destroyed, and the game's static state fresh, as entering play mode gives.
        /// </summary>
        protected static void ResetWorld()
        {
            Host.Clear();
            foreach (Type type in typeof(QuestManager).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.IsInitOnly || field.IsLiteral) continue;
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
        }

        protected static QuestManager Quests => QuestManager.Instance;

        protected static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Frame); i > 0; i--) Host.Step(Frame);
        }

        protected static void Press(Func<Keyboard, KeyControl> key)
        {
            Host.Press(key(Keyboard.current));
            Host.Step(Frame);
        }

        protected static void Click(Vector3 world)
        {
            Vector3 pixel = Host.WorldToScreen(world);
            Host.SetMousePosition(new Vector2(pixel.x, pixel.y));
            Host.Press(Mouse.current.leftButton);
            Host.Step(Frame);
        }

        protected static List<string> Labels()
        {
            return Host.GuiDraws.Where(d => d.kind == "Label").Select(d => d.text).ToList();
        }

        /// <summary>
        /// Texts of the TextMeshPro labels on active objects.
        /// </summary>
        protected static List<string> Texts()
        {
            return Host.FindAll<TextMeshProUGUI>().Select(t => t.text).ToList();
        }

        protected static void SkipIntro()
        {
            Host.Step(Frame);
            for (int i = 0; i < 40 && IntroSequenceUI.IsIntroActive; i++)
            {
                Press(k => k.spaceKey);
                Run(0.3f);
            }
            Run(1f);
            Assert.False(IntroSequenceUI.IsIntroActive);
        }
    }
}
