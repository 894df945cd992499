/*
 * Holds one quest's runtime state: its asset, its state and the zero-based index of the current
 * step.
 */
using UnityEngine;

namespace Shock.Quests
{
    /// <summary>
    /// Tracks runtime status and step advancement of an active quest sequence.
    /// </summary>
    public class QuestProgress
    {
        public QuestData Data;
        public QuestState State;
        public int CurrentStepIndex;

        public QuestProgress(QuestData data)
        {
            Data = data;
            State = QuestState.NotStarted;
            CurrentStepIndex = 0;
        }

        public QuestStep CurrentStep
        {
            get
            {
                // Null for a missing asset, a null step array or an index out of range, such as
                // past the last step after completion.
                if (Data == null || Data.steps == null || CurrentStepIndex < 0 || CurrentStepIndex >= Data.steps.Length)
                    return null;
                return Data.steps[CurrentStepIndex];
            }
        }
    }
}
