/*
 * Tests the citizen spawner and the citizens it creates. Each test builds a ground box and a
 * Citizens root holding two coloured template bodies and a bare extra child, and adds a
 * CitizenSpawner with any field overrides. It then loads the scene and steps one frame, after
 * which the clones are expected to exist. The first two tests check the clones' count, names,
 * colours, parts and placement, around the spawner or, when the spawner sits at the origin, around
 * the player. The third follows one citizen through its idle wait, walk, lightning stun and
 * arrival, reading the IsMoving bool from its Animator.
 */
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Shock.Abilities;
using Shock.AI;
using Shock.Example;
using Shock.UI;

namespace Shock.Tests
{
    public class CitizenTests : GameTest
    {
        /// <summary>
        /// These match the template bodies: CitizenA is red and CitizenB is green, so a clone's
        /// colour shows which template it came from.
        /// </summary>
        private static readonly Color Red = new Color(0.9f, 0.2f, 0.2f);
        private static readonly Color Green = new Color(0.2f, 0.9f, 0.2f);

        /// <summary>
        /// Drops the height from both points, so only distance over the ground counts; for example,
        /// (3, 7, 4) against (0, 0, 0) gives 5.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

        /// <summary>
        /// Builds the shared scene. Citizen_Old has no body and is expected to be gone after
        /// loading. The fields are passed to Scene.Add as name and value pairs, as in
        /// "totalCitizens", 1 in the third test.
        /// </summary>
        private static GameObject Citizens(Vector3 position, params object[] fields)
        {
            // A 1-unit-high box centred at y = -0.5 puts the ground's top at y = 0, and its 200 by
            // 200 size covers every point within 35 of the spawner.
            Scene.Root("Ground", new Vector3(0f, -0.5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            GameObject citizens = Scene.Root("Citizens", position);
            Scene.Body(Scene.Child("CitizenA", citizens.transform), Red);
            Scene.Body(Scene.Child("CitizenB", citizens.transform), Green);
            Scene.Child("Citizen_Old", citizens.transform);
            Scene.Add<CitizenSpawner>(citizens, fields);
            return citizens;
        }

        [Fact]
        public void Spawner_HidesTemplates_Places25RoundRobinClonesOnTheGroundNearIt_WithTheirParts()
        {
            Transform spawner = Citizens(new Vector3(5f, 0f, 5f)).transform;
            Scene.Load();
            Host.Step(Frame);

            // 27 is the 25 clones plus the two templates: CitizenA is hidden but kept, and
            // Citizen_Old is no longer a child.
            Assert.Equal(27, spawner.childCount);
            Assert.False(spawner.Find("CitizenA").gameObject.activeSelf);
            Assert.Null(spawner.Find("Citizen_Old"));
            for (int i = 1; i <= 25; i++)
            {
                Transform citizen = spawner.Find($"RuntimeCitizen_{i}");
                Assert.True(citizen.gameObject.activeInHierarchy);
                // Round robin over the templates in order: clone 1 is red, clone 2 green, clone 3
                // red, and so on, so odd numbers are red.
                Assert.Equal(i % 2 == 1 ? Red : Green, citizen.GetComponent<Renderer>().material.color);
                Assert.True(FlatDistance(citizen.position, spawner.position) <= 35f);
                // Equal to three decimals, so each clone stands on the ground's top rather than at
                // the spawner's height.
                Assert.Equal(0f, citizen.position.y, 3);
                CapsuleCollider body = citizen.GetComponent<CapsuleCollider>();
                Assert.Equal((0.4f, 1.8f), (body.radius, body.height));
                Assert.NotNull(citizen.GetComponent<NavMeshAgent>());
                Assert.NotNull(citizen.GetComponent<Animator>());
                Assert.NotNull(citizen.GetComponent<CitizenWanderAI>());
                Assert.True(citizen.GetComponent<LightningTarget>().EnableShockSpeech);
                Assert.NotNull(citizen.GetComponent<NPCShockSpeechUI>());
            }
        }

        [Fact]
        public void SpawnerAtTheOrigin_CentresOnThePlayer()
        {
            Transform spawner = Citizens(Vector3.zero).transform;
            // The player is about 84.9 units from the origin over the ground, so any point within
            // 35 of the player is at least 49.8 from the spawner. Passing the check therefore
            // proves the clones were centred on the player, not on the spawner.
            GameObject player = Scene.Root("Player", new Vector3(60f, 0f, 60f));
            player.tag = "Player";
            Scene.Load();
            Host.Step(Frame);

            for (int i = 1; i <= 25; i++)
            {
                Assert.True(FlatDistance(spawner.Find($"RuntimeCitizen_{i}").position, player.transform.position) <= 35f);
            }
        }

        [Fact]
        public void Citizen_IdlesAtLeastTwoSeconds_ThenWalksToAGroundPointNearItsSpawn_DrivingIsMoving_AStrikeStunsIt()
        {
            // With totalCitizens set to 1, RuntimeCitizen_1 is the only clone, so no other agent
            // affects its path.
            Transform spawner = Citizens(new Vector3(5f, 0f, 5f), "totalCitizens", 1).transform;
            Scene.Load();
            Host.Step(Frame);
            Transform citizen = spawner.Find("RuntimeCitizen_1");
            Animator animator = citizen.GetComponent<Animator>();
            int isMoving = Animator.StringToHash("IsMoving");
            Vector3 spawn = citizen.position;

            Run(1.9f);
            Assert.Equal(spawn, citizen.position);
            Assert.False(animator.GetBool(isMoving));

            // Steps until the first frame in which the citizen has moved, giving up after 400
            // frames. The loop ends as soon as the walk starts.
            for (int i = 0; i < 400 && citizen.position.Equals(spawn); i++) Host.Step(Frame);
            Assert.True(animator.GetBool(isMoving));
            Vector3 step = citizen.position;
            Run(0.5f);
            // Between 0.8 and 1.7 units in 0.5 s means a walking speed of roughly 1.6 to 3.4 units
            // a second.
            Assert.InRange(FlatDistance(step, citizen.position), 0.8f, 1.7f);

            // A strike stuns it for 1.1 s: it stands idle, then walks on.
            citizen.GetComponent<LightningTarget>().OnStruckByLightning(Vector3.zero);
            Vector3 struck = citizen.position;
            Run(1f);
            Assert.Equal(struck, citizen.position);
            Assert.False(animator.GetBool(isMoving));
            // Checking at 1 s and again at 1.2 s brackets the 1.1 s stun from both sides.
            Run(0.2f);
            Assert.NotEqual(struck, citizen.position);
            Assert.True(animator.GetBool(isMoving));

            // Runs 900 frames. The citizen must stop moving at least once, and on every frame it
            // must stay within 30.8 of its spawn point and on the ground.
            bool arrived = false;
            for (int i = 0; i < 15 * 60; i++)
            {
                Host.Step(Frame);
                arrived |= !animator.GetBool(isMoving);
                Assert.True(FlatDistance(spawn, citizen.position) <= 30.8f);
                Assert.Equal(0f, citizen.position.y, 3);
            }
            Assert.True(arrived);
        }
    }
}
