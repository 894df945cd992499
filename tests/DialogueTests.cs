/*
 * Tests the dialogue window end to end. OpenWindow builds the dialogue canvas, loads the scene and
 * counts how often the static OnDialogueStarted and OnDialogueEnded events fire. Each test starts
 * a dialogue built from Scene.Dialogue and Scene.Choice, then drives it with key presses, button
 * clicks and elapsed time. Cards reads the history cards under Content, so assertions can check
 * what has been shown and by which speaker.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Shock.Dialogue;
using Shock.Example;

namespace Shock.Tests
{
    public class DialogueTests : GameTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so both counts start at zero in every test.
        /// </summary>
        private int started, ended;

        private void OpenWindow()
        {
            Scene.DialogueCanvas();
            Scene.Load();
            DialogueUI.OnDialogueStarted += () => started++;
            DialogueUI.OnDialogueEnded += () => ended++;
        }

        /// <summary>
        /// The history cards in order: speaker name (null when hidden) and message.
        /// </summary>
        private static List<(string name, string message)> Cards()
        {
            Transform content = GameObject.Find("Content").transform;
            List<(string, string)> cards = new List<(string, string)>();
            for (int i = 0; i < content.childCount; i++)
            {
                Transform card = content.GetChild(i);
                GameObject name = card.Find("SpeakerNameText").gameObject;
                // Each card's MessageText is read even when the speaker name is hidden. A hidden
                // SpeakerNameText becomes null in the tuple.
                cards.Add((name.activeSelf ? name.GetComponent<TextMeshProUGUI>().text : null, card.Find("MessageText").GetComponent<TextMeshProUGUI>().text));
            }
            return cards;
        }

        [Fact]
        public void Dialogue_TypesLinesIntoCards_ChoiceByKeyShowsTheReply_AndTheNextDialogueFollows()
        {
            OpenWindow();
            // Has one line and no choices; it is reached only through the second choice of the
            // first dialogue.
            DialogueData next = Scene.Dialogue("Next", null, ("Указатель", "Площадь прямо."));
            DialogueData first = Scene.Dialogue("First",
                new[] { Scene.Choice("Нет", null), Scene.Choice("Да", next) },
                ("Колямбус", "Привет, Петя!"), ("Колямбус", "Пойдём?"));

            DialogueUI.Instance.StartDialogue(first);
            Run(0.1f);
            Assert.True(DialogueUI.Instance.IsDialogueActive);
            Assert.Equal(1, started);
            (string name, string message) = Cards().Single();
            Assert.Equal("Колямбус", name);
            // After 0.1 s the first line is only partly typed. The full quoted text is 15
            // characters long, so a length from 3 to 14 shows typing is under way.
            Assert.True(message.Length > 2 && message.Length < "\"Привет, Петя!\"".Length);

            // Space finishes the typing, and the card then holds the whole line in quotes.
            Press(k => k.spaceKey);
            Assert.Equal("\"Привет, Петя!\"", Cards()[0].message);
            Press(k => k.eKey);
            Run(0.5f);
            // A second line from the same speaker gets a card with its name hidden.
            Assert.Equal((null, "\"Пойдём?\""), Cards()[1]);
            Assert.Equal(2, Host.FindAll<Button>().Count);
            // The choice label shows its number in colour before the quoted text.
            Assert.Contains("<color=#E06D53>2.</color>  \"Да\"", Texts());

            // Key 2 picks the second choice. The choice is recorded as a card from "Вы", and both
            // buttons are removed.
            Press(k => k.digit2Key);
            Assert.Equal(("Вы", "\"Да\""), Cards()[2]);
            Assert.Empty(Host.FindAll<Button>());
            // A continue press in the pause before the next dialogue neither ends nor restarts it.
            Press(k => k.spaceKey);
            Run(0.5f);
            Assert.Equal("Указатель", Cards()[3].name);
            // Moving on to the next dialogue does not raise the started event again.
            Assert.Equal(1, started);

            Press(k => k.spaceKey);
            Press(k => k.spaceKey);
            // After these two presses the window is closed, and the ended event has fired once for
            // the whole chain.
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void Choices_HoldTheWindowAgainstAdvanceAndMissingNumbers_AClickedChoiceWithoutNextCloses()
        {
            OpenWindow();
            DialogueUI.Instance.StartDialogue(Scene.Dialogue("Ask", new[] { Scene.Choice("Да", null), Scene.Choice("Нет", null) }, ("Колямбус", "Идём?")));
            Run(0.5f);

            Press(k => k.spaceKey);
            // There is no third choice, so key 3 does nothing, just like the space press before
            // it. Both buttons remain.
            Press(k => k.digit3Key);
            Assert.Equal(2, Host.FindAll<Button>().Count);

            // The event system clicks a button by invoking its onClick.
            Host.FindAll<Button>()[0].onClick.Invoke();
            Assert.Equal(("Вы", "\"Да\""), Cards().Last());
            Run(0.3f);
            // The window stays open for 0.3 s after the click and has closed by 0.4 s, since this
            // choice has no next dialogue.
            Assert.True(DialogueUI.Instance.IsDialogueActive);
            Run(0.1f);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.Equal(1, ended);
        }
    }
}
