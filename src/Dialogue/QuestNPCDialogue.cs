/*
 * Lets an NPC open a dialogue that depends on quest progress. Update tracks whether the player is
 * within interactRadius. On entry it shows a prompt, or it starts the dialogue at once if
 * auto-triggering is on and the NPC is not following. Pressing E while in range also starts the
 * dialogue. Interact picks the first quest entry whose step is active, or falls back to the
 * default dialogue, and hands it to DialogueUI. When that entry asks for it, the NPC listens once
 * for the dialogue's end and then advances that entry's quest. Quest start and step events clear
 * the range flag, so the prompt or auto-trigger fires again.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using Shock.UI;
using Shock.Quests;

namespace Shock.Dialogue
{
    [RequireComponent(typeof(Collider))]
    public class QuestNPCDialogue : MonoBehaviour
    {
        [Header("NPC Profile")]
        [SerializeField] private string npcName = "Колямбус";
        
        [Header("Default / Idle Dialogue")]
        [SerializeField] private DialogueData defaultDialogue;

        [Header("Quest-Specific Dialogues")]
        [SerializeField] private List<QuestStepDialogue> questDialogues = new List<QuestStepDialogue>();

        [Header("Interaction Settings")]
        [SerializeField] private InteractionPromptUI promptUI;
        /// <summary>
        /// Straight 3D distance between pivots, height included.
        /// </summary>
        [SerializeField] private float interactRadius = 3.5f;
        /// <summary>
        /// Shown only when npcName is empty.
        /// </summary>
        [SerializeField] private string promptText = "[ E ] Поговорить";
        [SerializeField] private bool autoTriggerOnProximity = false;
        [SerializeField] private string playerTag = "Player";

        private Transform playerTransform;
        /// <summary>
        /// The last range state Update saw. The prompt and auto-trigger react only when it changes,
        /// so clearing it forces a fresh reaction.
        /// </summary>
        private bool isPlayerInRange;
        /// <summary>
        /// Set only here and never read.
        /// </summary>
        private int lastHandledStepIndex = -1;
        /// <summary>
        /// The quest of the entry whose dialogue advances a step when it ends.
        /// </summary>
        private string advanceQuestId;

        private void Start()
        {
            if (promptUI == null)
            {
                // With no prompt found here either, ShowPrompt and HidePrompt do nothing.
                promptUI = GetComponentInChildren<InteractionPromptUI>();
            }

            FindPlayer();
        }

        private void OnEnable()
        {
            // These are added while enabled and removed in OnDisable, so a disabled NPC stops
            // reacting to the static quest events.
            QuestManager.OnQuestStepAdvanced += HandleQuestStepChanged;
            QuestManager.OnQuestStarted += HandleQuestStarted;
        }

        private void OnDisable()
        {
            QuestManager.OnQuestStepAdvanced -= HandleQuestStepChanged;
            QuestManager.OnQuestStarted -= HandleQuestStarted;
        }

        private void HandleQuestStarted(QuestData quest)
        {
            ResetTriggerState();
        }

        private void HandleQuestStepChanged(QuestData quest, int stepIdx, QuestStep step)
        {
            ResetTriggerState();
        }

        private void ResetTriggerState()
        {
            // If the player is still near, the next Update sees a change from false to true. It
            // then shows the prompt or auto-starts again, once no dialogue is active.
            isPlayerInRange = false;
            HidePrompt();
        }

        private void FindPlayer()
        {
            // The tag is tried first, then an object named Player. FindWithTag throws if the tag
            // is not defined in the project.
            GameObject playerObj = GameObject.FindWithTag(playerTag) ?? GameObject.Find("Player");
            if (playerObj != null)
            {
                playerTransform = playerObj.transform;
            }
        }

        private void Update()
        {
            // Block interaction/proximity checks if any dialogue is active
            if (DialogueUI.Instance != null && DialogueUI.Instance.IsDialogueActive)
            {
                HidePrompt();
                // Clearing the range flag shows the prompt again once the dialogue ends; an
                // auto-triggering NPC keeps it, so its dialogue does not restart at once.
                if (!autoTriggerOnProximity) isPlayerInRange = false;
                return;
            }

            if (playerTransform == null)
            {
                FindPlayer();
                // The search repeats each frame until the player is found.
                if (playerTransform == null) return;
            }

            float dist = Vector3.Distance(transform.position, playerTransform.position);
            // For example, an NPC at (0,0,0) and a player at (3,0,2) are about 3.61 apart, which
            // is outside the 3.5 default.
            bool currentlyInRange = dist <= interactRadius;

            if (currentlyInRange != isPlayerInRange)
            {
                isPlayerInRange = currentlyInRange;
                if (isPlayerInRange)
                {
                    NPCFollowPlayer followComp = GetComponent<NPCFollowPlayer>();
                    bool isFollowingActive = followComp != null && followComp.enabled;

                    // An NPC with an enabled NPCFollowPlayer shows the prompt instead of
                    // auto-starting, even with autoTriggerOnProximity set.
                    if (autoTriggerOnProximity && !isFollowingActive)
                    {
                        Interact();
                    }
                    else
                    {
                        ShowPrompt();
                    }
                }
                else
                {
                    HidePrompt();
                }
            }

            // Strictly check for [E] to start dialogue
            if (isPlayerInRange)
            {
                // This is checked on every in-range frame, so E works whenever the prompt could be
                // up.
                if (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame)
                {
                    Interact();
                }
            }
        }

        /// <summary>
        /// Checks neither range nor an active dialogue; the callers in Update do that.
        /// </summary>
        public void Interact()
        {
            HidePrompt();
            TurnTowardsPlayer();

            bool advanceStep;
            DialogueData selectedDialogue = GetDialogueForCurrentQuestState(out advanceStep);
            
            // If no dialogue is chosen or no DialogueUI exists, nothing starts and no end handler
            // is added.
            if (selectedDialogue != null && DialogueUI.Instance != null)
            {
                DialogueUI.Instance.StartDialogue(selectedDialogue);
                
                if (advanceStep)
                {
                    // The handler is added only after StartDialogue returns and removes itself
                    // when called.
                    DialogueUI.OnDialogueEnded += HandleDialogueEnded;
                }
            }
        }

        private void TurnTowardsPlayer()
        {
            if (playerTransform == null)
            {
                FindPlayer();
            }
            if (playerTransform == null) return;

            Vector3 direction = playerTransform.position - transform.position;
            direction.y = 0f; // Keep character upright

            if (direction.sqrMagnitude > 0.001f)
            {
                // Height is zeroed above, so the NPC only turns about the vertical axis.
                transform.rotation = Quaternion.LookRotation(direction);
            }
        }

        /// <summary>
        /// Entries are tried in list order and the first whose step QuestManager reports active
        /// wins. Entries missing quest or dialogue data are skipped. advanceQuestId changes only
        /// when an entry matches.
        /// </summary>
        private DialogueData GetDialogueForCurrentQuestState(out bool advanceStep)
        {
            advanceStep = false;

            if (QuestManager.Instance != null)
            {
                foreach (var entry in questDialogues)
                {
                    if (entry.questData != null && entry.dialogueData != null)
                    {
                        if (QuestManager.Instance.IsQuestStepActive(entry.questData.questId, entry.requiredStepIndex))
                        {
                            advanceStep = entry.advanceStepOnComplete;
                            advanceQuestId = entry.questData.questId;
                            return entry.dialogueData;
                        }
                    }
                }
            }

            // Also reached when there is no QuestManager. If defaultDialogue is null, Interact
            // starts nothing.
            return defaultDialogue;
        }

        private void HandleDialogueEnded()
        {
            // Unsubscribing first makes the advance happen once per subscription.
            DialogueUI.OnDialogueEnded -= HandleDialogueEnded;
            
            if (QuestManager.Instance != null)
            {
                // Advances the quest of the entry that triggered the dialogue, which need not be
                // the active main quest.
                QuestManager.Instance.AdvanceQuestStep(advanceQuestId);
            }
        }

        private void ShowPrompt()
        {
            if (promptUI != null)
            {
                // A non-empty npcName replaces promptText with the key hint followed by the name.
                promptUI.Show(string.IsNullOrEmpty(npcName) ? promptText : "[ E ] " + npcName);
            }
        }

        private void HidePrompt()
        {
            if (promptUI != null)
            {
                promptUI.Hide();
            }
        }

        [System.Serializable]
        public struct QuestStepDialogue
        {
            public string note;
            public QuestData questData;
            /// <summary>
            /// Passed with the quest id to IsQuestStepActive.
            /// </summary>
            public int requiredStepIndex;
            public DialogueData dialogueData;
            public bool advanceStepOnComplete;
        }
    }
}
