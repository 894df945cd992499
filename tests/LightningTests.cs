/*
 * Tests the click-cast lightning ability: the lock, the orb's spawn point, the cooldown and
 * blocking during dialogue. It also covers chaining from target to target and removal of orbs and
 * bolts. Field builds ground, a downward-looking camera and the player, and Target adds standing
 * capsule bodies. Load records strike order in struck through OnTargetHit and unlocks the ability
 * only when no main quest is running. That leaves quest-driven tests to set the lock through their
 * steps.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Shock.Abilities;
using Shock.Dialogue;
using Shock.Example;
using Shock.Quests;

namespace Shock.Tests
{
    public class LightningTests : GameTest
    {
        /// <summary>
        /// xUnit makes a new instance per test, so the list starts empty each time.
        /// </summary>
        private readonly List<LightningTarget> struck = new List<LightningTarget>();

        /// <summary>
        /// Ground, a camera looking down on it and the player with the ability at the origin.
        /// </summary>
        private static void Field()
        {
            // The box is centred at -0.5 with height 1, so its top face lies at y = 0.
            Scene.Root("Ground", new Vector3(0f, -0.5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
            GameObject cam = Scene.Root("Main Camera", new Vector3(0f, 25f, -5f));
            cam.tag = "MainCamera";
            cam.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
            cam.AddComponent<Camera>();
            GameObject player = Scene.Root("Player", Vector3.zero);
            player.tag = "Player";
            player.AddComponent<ChainLightning>();
        }

        private static LightningTarget Target(string name, Vector3 position)
        {
            GameObject go = Scene.Root(name, position);
            CapsuleCollider body = go.AddComponent<CapsuleCollider>();
            // Centre 0.9 and height 1.8 make the capsule span y 0 to 1.8, standing on the ground.
            body.center = new Vector3(0f, 0.9f, 0f);
            body.radius = 0.4f;
            body.height = 1.8f;
            return go.AddComponent<LightningTarget>();
        }

        private void Load()
        {
            Scene.Load();
            LightningTarget.OnTargetHit += struck.Add;
            // In the first test the strike quest starts on game start, so this is skipped and its
            // lock step stays in force.
            if (QuestManager.Instance.GetActiveMainQuest() == null) Quests.SetLightningUnlocked(true);
            Run(0.5f);
        }

        /// <summary>
        /// Counts orbs still alive in the scene.
        /// </summary>
        private static int Orbs => Host.FindAll<LightningProjectile>().Count;

        /// <summary>
        /// Only line renderers named LightningBolt count as chain bolts.
        /// </summary>
        private static int Bolts => Host.FindAll<LineRenderer>().FindAll(l => l.name == "LightningBolt").Count;

        [Fact]
        public void Click_FiresNothingWhileLocked_ThenOnceAQuestStepUnlocksAnOrbFromAboveThePlayerStrikesTheTarget()
        {
            Field();
            LightningTarget target = Target("Target", new Vector3(0f, 0f, 5f));
            QuestData quest = ScriptableObject.CreateInstance<QuestData>();
            quest.questId = "strike";
            quest.startOnGameStart = true;
            // Step 0 locks, and step 1 unlocks and needs destroyed targets. One strike on step 1
            // therefore moves the quest to index 2.
            quest.steps = new[]
            {
                new QuestStep { lockLightningAbility = true },
                new QuestStep { stepType = QuestStepType.DestroyTargets, unlockLightningAbility = true },
                new QuestStep()
            };
            Host.AddResource("Quests/Strike", quest);
            Load();

            Click(target.transform.position);
            Assert.Equal(0, Orbs);

            Quests.AdvanceQuestStep("strike");
            Click(target.transform.position);
            Assert.Equal(1, Orbs);
            // The orb spawns 1.2 units above the player's origin, not at the click point.
            Assert.Equal(new Vector3(0f, 1.2f, 0f), Host.FindAll<LightningProjectile>()[0].transform.position);
            Run(0.5f);
            Assert.Equal(new[] { target }, struck);
            Assert.True(Quests.IsQuestStepActive("strike", 2));
        }

        [Fact]
        public void Casting_WaitsOutTheCooldown_AndNeverWhileADialogueIsOpen()
        {
            Field();
            Scene.DialogueCanvas();
            Load();
            Vector3 aim = new Vector3(0f, 0f, 5f);

            // Clicks land about 0.22 s and 0.43 s after the first cast. The test expects the
            // cooldown to block the second and allow the third while the first orb is still
            // flying.
            Click(aim);
            Run(0.2f);
            Click(aim);
            Assert.Equal(1, Orbs);
            Run(0.2f);
            Click(aim);
            Assert.Equal(2, Orbs);

            Run(1f);
            DialogueUI.Instance.StartDialogue(Scene.Dialogue("Talk", null, ("Колямбус", "Погоди!")));
            // With a dialogue open the click must spawn nothing; the zero also shows both earlier
            // orbs have gone.
            Click(aim);
            Assert.Equal(0, Orbs);
        }

        [Fact]
        public void Orb_StrikesTheFirstTarget_ChainsToTheNearestUnstruckUpToFour_BoltsVanish()
        {
            Field();
            // A to B is 3 apart, while G sits 3.5 to the side of A, so B is nearest. From B, C at
            // 3.5 beats G at about 4.61, and from C, D is next. The cap of four then leaves E
            // unstruck.
            LightningTarget a = Target("A", new Vector3(0f, 0f, 5f));
            LightningTarget b = Target("B", new Vector3(0f, 0f, 8f));
            LightningTarget c = Target("C", new Vector3(0f, 0f, 11.5f));
            LightningTarget d = Target("D", new Vector3(0f, 0f, 15f));
            Target("E", new Vector3(0f, 0f, 18.5f));
            Target("G", new Vector3(3.5f, 0f, 5f));
            Load();

            Click(a.transform.position);
            // Steps until the first strike, up to one second; the whole chain must already be
            // recorded by then.
            for (int i = 0; i < 60 && struck.Count == 0; i++) Host.Step(Frame);
            Assert.Equal(new[] { a, b, c, d }, struck);
            Assert.Equal(0, Orbs);
            // Four targets linked in order give three bolts, and all disappear within 0.25 s.
            Assert.Equal(3, Bolts);
            Run(0.25f);
            Assert.Equal(0, Bolts);
        }

        [Fact]
        public void Chain_MeasuresFlatDistance_NeverStrikesATargetTwice_AndAnOrbThatHitsNothingVanishesPastTen()
        {
            Field();
            LightningTarget a = Target("A", new Vector3(0f, 0f, 5f));
            // High is 3.5 from A on the ground but about 4.61 in 3D; being chained shows distance
            // is measured flat.
            LightningTarget high = Target("High", new Vector3(3.5f, 3f, 5f));
            Load();

            Click(a.transform.position);
            for (int i = 0; i < 60 && struck.Count == 0; i++) Host.Step(Frame);
            // With only two targets the chain ends after High instead of returning to A.
            Assert.Equal(new[] { a, high }, struck);
            Assert.Equal(1, Bolts);

            Run(0.5f);
            // A click with no target in line: the orb is alive about 0.7 s later and gone 0.15 s
            // after, with no new strike.
            Click(new Vector3(-6f, 0f, 0f));
            Run(0.7f);
            Assert.Equal(1, Orbs);
            Run(0.15f);
            Assert.Equal(0, Orbs);
            Assert.Equal(2, struck.Count);
        }
    }
}
