using UnityEngine;
using Shock.Dialogue;

namespace Shock.Quests
{
    /// <summary>
    /// Detects player entering a specific collider and fires quest advancement or triggers a cutscene.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class QuestTrigger : MonoBehaviour
    {
        [Header("Quest Condition")]
        [SerializeField] private QuestData questData;
        /// <summary>
        /// The trigger fires only while this step of questData is active; without a quest or
        /// manager the check is skipped and any player entry fires.
        /// </summary>
        [SerializeField] private int requiredStepIndex = 0;

        [Header("Action On Trigger")]
        [SerializeField] private DialogueData dialogueToPlay;
        [SerializeField] private bool advanceStepOnTrigger = true;
        [SerializeField] private bool triggerOnceOnly = true;

        [Header("Interaction Filter")]
        [SerializeField] private string playerTag = "Player";

        private bool hasTriggered = false;

        /// <summary>
        /// Editor Reset runs when the component is added, so the collider starts as a trigger and
        /// OnTriggerEnter can fire.
        /// </summary>
        private void Reset()
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (hasTriggered && triggerOnceOnly) return;

            // Accepts an object with the player tag or one named "Player", so untagged players
            // still count.
            if (!other.CompareTag(playerTag) && other.name != "Player")
                return;

            if (questData != null && QuestManager.Instance != null)
            {
                if (!QuestManager.Instance.IsQuestStepActive(questData.questId, requiredStepIndex))
                    return;
            }

            // Set before acting, so a once-only trigger cannot fire again even if the action does
            // nothing.
            hasTriggered = true;
            ExecuteAction();
        }

        public void ExecuteAction()
        {
            if (dialogueToPlay != null && DialogueUI.Instance != null)
            {
                DialogueUI.Instance.StartDialogue(dialogueToPlay);

                if (advanceStepOnTrigger)
                {
                    // With a dialogue, the step advances only after it ends. The handler
                    // unsubscribes itself, and a re-entry during the dialogue does not add it
                    // twice, so each trigger advances at most one step per dialogue.
                    DialogueUI.OnDialogueEnded -= HandleDialogueEnded;
                    DialogueUI.OnDialogueEnded += HandleDialogueEnded;
                    return;
                }
            }
            else if (advanceStepOnTrigger)
            {
                if (questData != null && QuestManager.Instance != null)
                {
                    QuestManager.Instance.AdvanceQuestStep(questData.questId);
                }
            }
        }

        private void HandleDialogueEnded()
        {
            DialogueUI.OnDialogueEnded -= HandleDialogueEnded;
            if (questData != null && QuestManager.Instance != null)
            {
                QuestManager.Instance.AdvanceQuestStep(questData.questId);
            }
        }
    }
}
