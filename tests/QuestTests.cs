/*
 * Tests QuestManager against the built scene's quest and against QuestData assets made in code. It
 * covers loading and auto-start, advancing and completing steps, and the DestroyTargets count. It
 * also covers restart rules, the ability flags carried by steps, and starting a quest registered
 * after load once the intro ends. Quest fills id, title, auto-start flag and steps; Target places
 * a bare LightningTarget.
 */
using UnityEngine;
using Xunit;
using Shock.Abilities;
using Shock.Example;
using Shock.Quests;

namespace Shock.Tests
{
    public class QuestTests : GameTest
    {
        private static QuestData Quest(string id, bool startOnGameStart, params QuestStep[] steps)
        {
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.questId = id;
            quest.title = id;
            quest.startOnGameStart = startOnGameStart;
            quest.steps = steps;
            return quest;
        }

        private static LightningTarget Target(string name, Vector3 position)
        {
            GameObject go = Scene.Root(name, position);
            return go.AddComponent<LightningTarget>();
        }

        [Fact]
        public void QuestManager_LoadsQuestFromResources_StartsIt_AndAnswersFromItsState()
        {
            Scene.Build();
            Scene.Load();

            Assert.NotNull(Quests);
            QuestData quest = Quests.GetActiveMainQuest();
            Assert.Equal("first_spark", quest.questId);
            Assert.True(Quests.IsQuestStepActive("first_spark", 0));
            // Step 0's objective text is reported as the current objective.
            Assert.Equal("Поговори с Колямбусом", Quests.GetCurrentObjectiveText());
            Assert.False(QuestManager.IsLightningUnlocked);

            // Each successful advance returns true. The ability is unlocked by the time index 2 is
            // active.
            Assert.True(Quests.AdvanceQuestStep("first_spark"));
            Assert.True(Quests.AdvanceQuestStep("first_spark"));
            Assert.Equal(2, Quests.GetQuestProgress("first_spark").CurrentStepIndex);
            Assert.True(QuestManager.IsLightningUnlocked);
            // SetLightningUnlocked overrides the flag directly, whatever the step says.
            Quests.SetLightningUnlocked(false);
            Assert.False(QuestManager.IsLightningUnlocked);

            // Two more advances from index 2 complete the quest. After that the objective text is
            // empty and an unknown id gives null progress.
            Quests.AdvanceQuestStep("first_spark");
            Quests.AdvanceQuestStep("first_spark");
            Assert.True(Quests.IsQuestCompleted("first_spark"));
            Assert.Equal("", Quests.GetCurrentObjectiveText());
            Assert.Null(Quests.GetQuestProgress("unknown"));
        }

        [Fact]
        public void DestroyTargetsStep_AdvancesOnTheThirdNewTarget_AndCountsNoHitOutsideIt()
        {
            // Registered as a resource so Scene.Load finds it and, since it starts on game start,
            // runs it.
            Host.AddResource("Quests/Targets", Quest("targets", true,
                new QuestStep { objectiveText = "talk" },
                new QuestStep { objectiveText = "strike", stepType = QuestStepType.DestroyTargets, requiredTargetCount = 3 },
                new QuestStep { objectiveText = "done" }));
            LightningTarget a = Target("A", new Vector3(0f, 0f, 0f));
            LightningTarget b = Target("B", new Vector3(5f, 0f, 0f));
            LightningTarget c = Target("C", new Vector3(10f, 0f, 0f));
            LightningTarget d = Target("D", new Vector3(15f, 0f, 0f));
            Scene.Load();

            // A hit during the talk step does not advance anything.
            a.OnStruckByLightning(Vector3.zero);
            Assert.True(Quests.IsQuestStepActive("targets", 0));
            Quests.AdvanceQuestStep("targets");

            // B, C and B again leave step 1 active, so the repeat of B adds nothing.
            b.OnStruckByLightning(Vector3.zero);
            c.OnStruckByLightning(Vector3.zero);
            b.OnStruckByLightning(Vector3.zero);
            Assert.True(Quests.IsQuestStepActive("targets", 1));
            // A was struck before this step and does not count now either. D is the third counted
            // target, after B and C.
            a.OnStruckByLightning(Vector3.zero);
            Assert.True(Quests.IsQuestStepActive("targets", 1));
            d.OnStruckByLightning(Vector3.zero);
            Assert.True(Quests.IsQuestStepActive("targets", 2));
        }

        [Fact]
        public void StartQuest_RestartsOneInProgressFromZero_ButNeverACompletedOne()
        {
            // Not auto-started, so advancing before StartQuest returns false.
            QuestData quest = Quest("q", false, new QuestStep(), new QuestStep());
            Scene.Load();
            Assert.False(Quests.AdvanceQuestStep("q"));

            Quests.StartQuest(quest);
            Quests.AdvanceQuestStep("q");
            // Starting a quest that is in progress resets it to index 0.
            Quests.StartQuest(quest);
            Assert.True(Quests.IsQuestStepActive("q", 0));

            Quests.AdvanceQuestStep("q");
            Quests.AdvanceQuestStep("q");
            Assert.True(Quests.IsQuestCompleted("q"));
            // Starting a completed quest leaves it completed, and it can no longer be advanced.
            Quests.StartQuest(quest);
            Assert.True(Quests.IsQuestCompleted("q"));
            Assert.False(Quests.AdvanceQuestStep("q"));
        }

        [Fact]
        public void StepAbilityFlags_UnlockWinsOverLock_AndAStepWithNeitherKeepsTheState()
        {
            // Step 0 sets both flags and ends up unlocked. Step 1 locks, and step 2 sets neither,
            // so the lock stays.
            QuestData quest = Quest("flags", false,
                new QuestStep { unlockLightningAbility = true, lockLightningAbility = true },
                new QuestStep { lockLightningAbility = true },
                new QuestStep());
            Scene.Load();

            Quests.StartQuest(quest);
            Assert.True(QuestManager.IsLightningUnlocked);
            Quests.AdvanceQuestStep("flags");
            Assert.False(QuestManager.IsLightningUnlocked);
            Quests.AdvanceQuestStep("flags");
            Assert.False(QuestManager.IsLightningUnlocked);
        }

        [Fact]
        public void IntroEnd_StartsAStartOnGameStartQuestThatIsNotStartedYet()
        {
            Scene.Load();
            // Registered after load, so it stays NotStarted until the intro ends.
            QuestData late = Quest("late", true, new QuestStep { objectiveText = "go" });
            Quests.RegisterQuestData(late);
            Assert.Equal(QuestState.NotStarted, Quests.GetQuestProgress("late").State);

            SkipIntro();
            Assert.True(Quests.IsQuestStepActive("late", 0));
        }
    }
}
