/*
 * Exercises the intro: paragraphs typed out as labels over a texture, and a press that completes
 * typing without advancing. It also covers a later press that advances, auto-advance after a
 * finished paragraph, and the fade-out that ends the intro. Story reads the first label of the
 * latest frame, so every check follows at least one step.
 */
using System.Linq;
using Xunit;
using Shock.Example;
using Shock.UI;
using UnityEngine;

namespace Shock.Tests
{
    public class IntroTests : GameTest
    {
        /// <summary>
        /// Full paragraph texts; partial frames are compared as prefixes of these.
        /// </summary>
        private const string First = "Петя с детства зачитывался комиксами о супергероях. Он тренировался каждый день и верил, что однажды обретет суперсилу.";
        private const string Second = "И этот день настал. Внезапный случай подарил ему способность метать молнии.";

        /// <summary>
        /// The story text drawn in the last frame (the main label; the shadow repeats it).
        /// </summary>
        private static string Story() => Labels().FirstOrDefault() ?? "";

        [Fact]
        public void Intro_TypesParagraph_SpaceCompletesItThenTheNextPressAdvances()
        {
            Scene.Load();
            Run(0.5f);
            Assert.True(IntroSequenceUI.IsIntroActive);
            Assert.Contains(Host.GuiDraws, d => d.kind == "Texture");
            string typed = Story();
            // After 0.5 s only part of the paragraph may be typed: more than 3 characters but not
            // all.
            Assert.True(typed.Length > 3 && typed.Length < First.Length);
            // xUnit's StartsWith takes the expected prefix first, so this checks that the typed
            // text is a prefix of First.
            Assert.StartsWith(typed, First);

            Press(k => k.spaceKey);
            Run(0.1f);
            Assert.Equal(First, Story());
            Assert.Contains("[ Пробел ] Далее", Labels());

            Press(k => k.spaceKey);
            Run(0.5f);
            // Current text must be a prefix of Second, meaning the next paragraph has started
            // typing.
            Assert.StartsWith(Story(), Second);
        }

        [Fact]
        public void Intro_PressThatCompletesTypingNeverAdvances_WhicheverFrameItLandsOn()
        {
            // Offsets 0 to 2 shift the press across three consecutive frames. ResetWorld restarts
            // the intro each time, because the loop runs inside one test instance.
            for (int offset = 0; offset < 3; offset++)
            {
                ResetWorld();
                Scene.Load();
                Run(0.5f);
                for (int i = 0; i < offset; i++) Host.Step(Frame);
                Press(k => k.enterKey);
                Run(0.3f);
                // Even 0.3 s after the press, the first paragraph is still shown whole, so that
                // press never advanced.
                Assert.Equal(First, Story());
            }
        }

        [Fact]
        public void Intro_FinishedParagraphAdvancesByItself_LastOneFadesOutAndEnds()
        {
            Scene.Load();
            Run(0.2f);
            // Escape at 0.2 s completes the first paragraph. It is still shown 3.3 s later and
            // replaced by 3.8 s.
            Press(k => k.escapeKey);
            Run(3.3f);
            Assert.Equal(First, Story());
            Run(0.5f);
            // Needed because an empty story is a prefix of any text and would pass the next check
            // on its own.
            Assert.NotEmpty(Story());
            Assert.StartsWith(Story(), Second);

            // Second paragraph: a click finishes it and E advances; the third, E finishes it.
            Host.Press(UnityEngine.InputSystem.Mouse.current.leftButton);
            Host.Step(Frame);
            Run(0.1f);
            Press(k => k.eKey);
            Run(0.5f);
            Press(k => k.eKey);
            Run(0.1f);
            // Once the last paragraph is complete, the prompt changes to starting the game.
            Assert.Contains("[ Пробел ] Начать игру", Labels());
            Press(k => k.spaceKey);
            Run(0.5f);
            Assert.True(IntroSequenceUI.IsIntroActive);
            // Half a second after the press the intro is still active, with the texture drawn
            // below full alpha while it fades.
            Assert.Contains(Host.GuiDraws, d => d.kind == "Texture" && d.color.a < 1f);
            Run(0.5f);
            Assert.False(IntroSequenceUI.IsIntroActive);
            // After the fade the intro draws nothing at all.
            Assert.Empty(Host.GuiDraws);
        }
    }
}
