/*
 * Tests that dialogues start from player interaction in a loaded scene: a signpost, a trigger with
 * frontal-approach and once-only options, an auto-starting trigger, and quest NPCs whose dialogues
 * advance quest steps. Each test builds a scene through the Scene helpers and loads it. It then
 * moves the player with PutPlayer, presses keys and runs time, and asserts on the prompt texts,
 * DialogueUI.Instance.IsDialogueActive and quest step state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;
using Shock.Dialogue;
using Shock.Example;
using Shock.Quests;
using Shock.UI;

namespace Shock.Tests
{
    public class TalkTests : GameTest
    {
        /// <summary>
        /// Moves the object tagged Player to ground height at (x, z), then steps one frame so
        /// components that react to the player's position see the move before the next assertion.
        /// </summary>
        private static void PutPlayer(float x, float z)
        {
            GameObject.FindWithTag("Player").transform.position = new Vector3(x, 0f, z);
            Host.Step(Frame);
        }

        /// <summary>
        /// Reads the text of the newest message, which is the last child under the object named
        /// Content. At least one message must exist, since with none the index becomes -1.
        /// </summary>
        private static string LastMessage()
        {
            Transform content = GameObject.Find("Content").transform;
            return content.GetChild(content.childCount - 1).Find("MessageText").GetComponent<TextMeshProUGUI>().text;
        }

        [Fact]
        public void Signpost_ShowsPromptInRange_AndEStartsItsDialogue()
        {
            Scene.Build();
            Scene.Load();
            Run(0.3f);
            // With the player at its start, no prompt shows, so the prompt seen later comes from
            // moving next to the sign.
            Assert.DoesNotContain("[ E ]", Texts());

            PutPlayer(-4f, 3f);
            Assert.Contains("[ E ]", Texts());
            Press(k => k.eKey);
            Assert.True(DialogueUI.Instance.IsDialogueActive);
            Assert.Equal("\"Городская площадь — прямо.\"", LastMessage());
            Assert.DoesNotContain("[ E ]", Texts());
        }

        [Fact]
        public void DialogueTrigger_FrontalConeAndOnceOnly_AutoStartQuietForAMomentAfterADialogue()
        {
            Scene.DialogueCanvas();
            GameObject player = Scene.Root("Player", new Vector3(0f, 0f, -2f));
            player.tag = "Player";
            GameObject sign = Scene.Root("Sign", Vector3.zero);
            Scene.Add<DialogueTrigger>(sign, "dialogueData", Scene.Dialogue("Sign", null, ("Указатель", "Один раз.")),
                "requireFrontalApproach", true, "triggerOnceOnly", true);
            Scene.Child("Prompt", sign.transform).AddComponent<InteractionPromptUI>();
            GameObject herald = Scene.Root("Herald", new Vector3(10f, 0f, 0f));
            Scene.Add<DialogueTrigger>(herald, "dialogueData", Scene.Dialogue("Herald", null, ("Глашатай", "Слушайте!")),
                "triggerType", DialogueTrigger.TriggerType.OnTriggerEnter);
            Scene.Load();

            // The player starts at (0, -2), behind the sign, and gets no prompt there.
            Run(0.3f);
            Assert.DoesNotContain("[ E ]", Texts());
            // (2, 0.1) is close but to the side of the sign, outside its frontal cone, so still no
            // prompt. (0, 2) lies straight ahead and shows one.
            PutPlayer(2f, 0.1f);
            Assert.DoesNotContain("[ E ]", Texts());
            PutPlayer(0f, 2f);
            Assert.Contains("[ E ]", Texts());
            Press(k => k.eKey);
            // The one-line dialogue closes after two Space presses.
            Press(k => k.spaceKey);
            Press(k => k.spaceKey);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            // Half a second later E does nothing and the prompt stays hidden, because
            // triggerOnceOnly is set.
            Run(0.5f);
            Press(k => k.eKey);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.DoesNotContain("[ E ]", Texts());

            // Entering the herald's area at x = 10 starts its OnTriggerEnter dialogue with no key
            // press.
            PutPlayer(10f, 1f);
            Assert.True(DialogueUI.Instance.IsDialogueActive);
            Assert.Equal("Глашатай", GameObject.Find("Content").transform.GetChild(0).Find("SpeakerNameText").GetComponent<TextMeshProUGUI>().text);
            Press(k => k.spaceKey);
            Press(k => k.spaceKey);
            // 0.1 s after closing, the herald has not restarted while the player stays inside. By
            // 0.3 s it has, so the quiet period after a dialogue ends somewhere in between.
            Run(0.1f);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Run(0.2f);
            Assert.True(DialogueUI.Instance.IsDialogueActive);
        }

        [Fact]
        public void QuestNpc_PromptWithName_ETurnsHimAndStartsTheStepDialogue_ItsEndAdvancesTheQuest()
        {
            Scene.Build();
            Scene.Load();
            PutPlayer(1f, 2f);
            Assert.Contains("[ E ] Колямбус", Texts());

            Press(k => k.eKey);
            Transform npc = GameObject.Find("Колямбус").transform;
            // After E, the NPC faces -x to within 1 degree.
            Assert.True(Vector3.Angle(npc.forward, Vector3.right * -1f) < 1f);
            Assert.Equal("\"Петя! Говорят, ты теперь умеешь метать молнии?\"", LastMessage());
            Assert.DoesNotContain("[ E ] Колямбус", Texts());

            Press(k => k.spaceKey);
            Run(1.5f);
            Press(k => k.digit1Key);
            // Choosing option 1 does not advance the step at once. The step moves to 1 only after
            // the dialogue has closed, 0.4 s later.
            Assert.True(Quests.IsQuestStepActive("first_spark", 0));
            Run(0.4f);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.True(Quests.IsQuestStepActive("first_spark", 1));
        }

        [Fact]
        public void QuestNpc_WithNoEntryForTheStep_PlaysTheDefaultDialogue_WhichAdvancesNothing()
        {
            Scene.Build();
            Scene.Load();
            // Two advances put first_spark on step 2, which has no entry on this NPC, so its
            // default dialogue plays and the step stays at 2.
            Quests.AdvanceQuestStep("first_spark");
            Quests.AdvanceQuestStep("first_spark");
            PutPlayer(1f, 2f);
            Press(k => k.eKey);
            Assert.Equal("\"Ну что, Петя, как успехи?\"", LastMessage());
            Press(k => k.spaceKey);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Run(0.5f);
            Assert.True(Quests.IsQuestStepActive("first_spark", 2));
            Assert.Contains("[ E ] Колямбус", Texts());

            // At x = 20 the player is out of range and the name prompt disappears.
            PutPlayer(20f, 2f);
            Assert.DoesNotContain("[ E ] Колямбус", Texts());
        }

        [Fact]
        public void QuestNpc_EntryOfAQuestThatIsNotTheActiveOne_AdvancesThatQuest()
        {
            QuestData errand = Quest("errand");
            QuestData main = Quest("main");
            Scene.DialogueCanvas();
            Scene.Root("Player", Vector3.zero).tag = "Player";
            Scene.Add<QuestNPCDialogue>(Scene.Root("Npc", new Vector3(2f, 0f, 0f)), "questDialogues", new List<QuestNPCDialogue.QuestStepDialogue>
            {
                new QuestNPCDialogue.QuestStepDialogue { questData = errand, requiredStepIndex = 0, dialogueData = Scene.Dialogue("Errand", null, ("Лавочник", "Спасибо!")), advanceStepOnComplete = true }
            });
            Scene.Load();
            // errand starts before main. The only entry is for errand step 0, and the asserts
            // below expect that quest to advance while main stays on step 0.
            Quests.StartQuest(errand);
            Quests.StartQuest(main);
            Host.Step(Frame);

            // The player at the origin is already in range of the NPC at x = 2, so E works without
            // moving.
            Press(k => k.eKey);
            Press(k => k.spaceKey);
            Press(k => k.spaceKey);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.True(Quests.IsQuestStepActive("errand", 1));
            Assert.True(Quests.IsQuestStepActive("main", 0));
        }

        /// <summary>
        /// Builds an in-memory quest with the given id and two empty steps, so advancing from step
        /// 0 lands on a valid step 1.
        /// </summary>
        private static QuestData Quest(string id)
        {
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.questId = id;
            quest.steps = new[] { new QuestStep(), new QuestStep() };
            return quest;
        }
    }
}
