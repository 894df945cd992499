using System;
using UnityEngine;

namespace Shock.Quests
{
    /// <summary>
    /// Represents a step/task inside a quest. Can include optional dialogue and gameplay events.
    /// </summary>
    [Serializable]
    public class QuestStep
    {
        [Header("Step Info")]
        public string stepId;
        public string objectiveText;
        /// <summary>
        /// Only DestroyTargets has built-in handling in QuestManager; other types need a call to
        /// AdvanceQuestStep.
        /// </summary>
        public QuestStepType stepType;

        [Header("Optional Step Data")]
        public Dialogue.DialogueData dialogueData;

        [Header("Ability Controls")]
        public bool unlockLightningAbility;
        /// <summary>
        /// Ignored when unlockLightningAbility is also set; if neither is set, the ability state is
        /// left unchanged.
        /// </summary>
        public bool lockLightningAbility;

        [Header("Events / Rewards")]
        public string stepCompletionMessage;
        /// <summary>
        /// Used only by DestroyTargets steps: the number of target hits needed before the step
        /// advances.
        /// </summary>
        public int requiredTargetCount = 1;
    }
}
