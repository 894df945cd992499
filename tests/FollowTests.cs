/*
 * Drives an NPC's follow behaviour frame by frame. It uses the built scene, where quest steps
 * switch following on and off, and a bare scene with one follower placed by hand. Distances are
 * measured on the ground plane only. The checks cover the animator's moving flag, the facing and
 * height while walking, the gap where the NPC stops, and that it holds its position once following
 * ends.
 */
using UnityEngine;
using Xunit;
using Shock.Dialogue;
using Shock.Example;

namespace Shock.Tests
{
    public class FollowTests : GameTest
    {
        /// <summary>
        /// Hashed once so each check uses the int overload of GetBool.
        /// </summary>
        private static readonly int IsMoving = Animator.StringToHash("IsMoving");

        /// <summary>
        /// Drops y before measuring, so height never counts: (0,5,0) and (3,0,4) are 5 apart.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

        [Fact]
        public void Npc_WalksAfterThePlayerDuringItsSteps_FacingIt_OnTheGround_AndStopsOnALaterStep()
        {
            Scene.Build();
            Scene.Load();
            Transform player = GameObject.Find("Player").transform;
            Transform npc = GameObject.Find("Колямбус").transform;
            Animator animator = npc.GetComponent<Animator>();

            // Step 0 to step 1 of first_spark is the step during which the test expects the NPC to
            // follow.
            Quests.AdvanceQuestStep("first_spark");
            player.position = new Vector3(0f, 0f, 12f);
            Run(1f);
            Assert.True(animator.GetBool(IsMoving));
            Assert.True(FlatDistance(npc.position, player.position) < 9f);
            Assert.True(Vector3.Angle(npc.forward, player.position - npc.position) < 10f);
            // Clamp returns y unchanged only when it lies within ±0.05, so this checks the NPC
            // stays on the ground.
            Assert.True(Mathf.Clamp(npc.position.y, -0.05f, 0.05f) == npc.position.y);

            Run(4f);
            Assert.False(animator.GetBool(IsMoving));
            Assert.InRange(FlatDistance(npc.position, player.position), 1.8f, 2.0f);

            // The later step must stop following: the NPC's position stays exactly equal even
            // though the player jumps 8 units away.
            Quests.AdvanceQuestStep("first_spark");
            Vector3 stopped = npc.position;
            player.position = new Vector3(0f, 0f, 20f);
            Run(1f);
            Assert.Equal(stopped, npc.position);
        }

        [Fact]
        public void Npc_StartsPastStoppingDistancePlusHalf_StopsInsideMinusHalf_AndIsSetBehindAFarPlayer()
        {
            GameObject player = Scene.Root("Player", Vector3.zero);
            player.tag = "Player";
            GameObject npc = Scene.Root("Npc", new Vector3(0f, 0f, 2.8f));
            Scene.Add<NPCFollowPlayer>(npc, "isFollowing", true);
            Scene.Load();

            Run(0.5f);
            // The 2.8 gap is too small to start following, so the position stays exactly the same.
            Assert.Equal(2.8f, npc.transform.position.z);

            // Gap becomes 3.2, enough to start moving; it then stops with a gap of 1.9 to 2.0.
            player.transform.position = new Vector3(0f, 0f, -0.4f);
            Run(2f);
            Assert.InRange(npc.transform.position.z - player.transform.position.z, 1.9f, 2.0f);

            float stoppedAt = npc.transform.position.z;
            // A 2.9 gap from the stop point still holds the NPC, and 3.05 starts it again.
            player.transform.position = new Vector3(0f, 0f, stoppedAt - 2.9f);
            Run(0.5f);
            Assert.Equal(stoppedAt, npc.transform.position.z);
            player.transform.position = new Vector3(0f, 0f, stoppedAt - 3.05f);
            Run(0.5f);
            Assert.True(npc.transform.position.z < stoppedAt - 0.5f);

            // A player yawed 90° faces +x, so one frame puts the NPC 2.5 units behind it at (-2.5,
            // 0, -40).
            player.transform.position = new Vector3(0f, 0f, -40f);
            player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Host.Step(Frame);
            Assert.True(Vector3.Distance(new Vector3(-2.5f, 0f, -40f), npc.transform.position) < 0.001f);
        }
    }
}
