using System;
using UnityEngine;

namespace Shock.Quests
{
    /// <summary>
    /// Quest state enum
    /// </summary>
    public enum QuestState
    {
        /// <summary>
        /// NotStarted comes first, so it is the default value of an unset QuestState.
        /// </summary>
        NotStarted,
        InProgress,
        Completed,
        Failed
    }

    /// <summary>
    /// Type of quest step
    /// </summary>
    public enum QuestStepType
    {
        /// <summary>
        /// TalkToNPC comes first, so it is the default value of an unset QuestStepType.
        /// </summary>
        TalkToNPC,
        ReachLocation,
        DestroyTargets,
        Custom
    }
}
