/*
 * Tests QuestTrigger zones. In the built scene, the Square zone opens a dialogue when the player
 * walks in on step 1 and advances the quest only once that dialogue closes. A zone built by hand
 * checks that entry counts only on its step and only for the player, and fires once. Enter moves
 * an object into the zone and back out, one frame each.
 */
using System.Reflection;
using UnityEngine;
using Xunit;
using Shock.Dialogue;
using Shock.Example;
using Shock.Quests;

namespace Shock.Tests
{
    public class QuestTriggerTests : GameTest
    {
        [Fact]
        public void PlayerEnteringTheSquareOnItsStep_PlaysTheDialogue_ThenAdvances()
        {
            Scene.Build();
            Scene.Load();
            Quests.AdvanceQuestStep("first_spark");
            Run(0.1f);

            // z = 14 is inside the Square zone, and one frame later the dialogue is open while
            // step 1 is still active.
            GameObject.Find("Player").transform.position = new Vector3(0f, 0f, 14f);
            Host.Step(Frame);
            Assert.True(DialogueUI.Instance.IsDialogueActive);
            Assert.True(Quests.IsQuestStepActive("first_spark", 1));

            // The two presses close the dialogue, and only then does the quest reach index 2.
            Press(k => k.spaceKey);
            Press(k => k.spaceKey);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.True(Quests.IsQuestStepActive("first_spark", 2));
        }

        [Fact]
        public void RepeatableZone_ReenteredWhileItsDialogueRuns_AdvancesOneStepOnly()
        {
            Scene.Build();
            Scene.Load();
            QuestTrigger square = GameObject.Find("Square").GetComponent<QuestTrigger>();
            // Makes the zone repeatable by setting its private field by name. A renamed field
            // makes GetField return null and SetValue throw.
            typeof(QuestTrigger).GetField("triggerOnceOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(square, false);
            Quests.AdvanceQuestStep("first_spark");
            Transform player = GameObject.Find("Player").transform;

            // Enter, leave and re-enter while the first dialogue is still open; the quest still
            // advances only one step.
            player.position = new Vector3(0f, 0f, 14f);
            Host.Step(Frame);
            player.position = Vector3.zero;
            Host.Step(Frame);
            player.position = new Vector3(0f, 0f, 14f);
            Host.Step(Frame);
            Press(k => k.spaceKey);
            Press(k => k.spaceKey);
            Assert.False(DialogueUI.Instance.IsDialogueActive);
            Assert.True(Quests.IsQuestStepActive("first_spark", 2));
        }

        [Fact]
        public void Zone_IgnoresOtherStepsAndObjects_AndFiresOnceOnly()
        {
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.questId = "zone";
            // Four steps, so reaching index 2 does not complete the quest.
            quest.steps = new[] { new QuestStep(), new QuestStep(), new QuestStep(), new QuestStep() };
            GameObject zone = Scene.Root("Zone", new Vector3(0f, 0f, 10f));
            zone.AddComponent<BoxCollider>().isTrigger = true;
            Scene.Add<QuestTrigger>(zone, "questData", quest, "requiredStepIndex", 1);
            GameObject player = Scene.Root("Player", Vector3.zero);
            player.tag = "Player";
            // Player and Other both carry colliders, leaving the Player tag as the only difference
            // between them.
            player.AddComponent<CapsuleCollider>();
            GameObject other = Scene.Root("Other", new Vector3(0f, 0f, -10f));
            other.AddComponent<CapsuleCollider>();
            Scene.Load();
            Quests.StartQuest(quest);

            void Enter(GameObject go)
            {
                go.transform.position = new Vector3(0f, 0f, 10f);
                Host.Step(Frame);
                go.transform.position = new Vector3(0f, 0f, -10f);
                Host.Step(Frame);
            }

            // Entering on step 0 does nothing, since the zone waits for step 1.
            Enter(player);
            Assert.True(Quests.IsQuestStepActive("zone", 0));
            Quests.AdvanceQuestStep("zone");
            // Other enters on the right step but lacks the Player tag, so nothing happens.
            Enter(other);
            Assert.True(Quests.IsQuestStepActive("zone", 1));
            Enter(player);
            Assert.True(Quests.IsQuestStepActive("zone", 2));

            // Restarting and returning to step 1 does not re-arm the zone, so the player's entry
            // is ignored.
            Quests.StartQuest(quest);
            Quests.AdvanceQuestStep("zone");
            Enter(player);
            Assert.True(Quests.IsQuestStepActive("zone", 1));
        }
    }
}
