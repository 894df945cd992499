/*
 * Starts a dialogue for the player based on proximity. Each frame, Update measures the
 * straight-line distance to a player found by tag or by name, and can also require a frontal
 * angle. The result feeds an edge-triggered in-range flag that shows or hides a prompt. Depending
 * on the trigger type, the dialogue starts either when the player first enters range or when E is
 * pressed while in range. Range is forced off while any dialogue runs, for 0.2 s after one ends,
 * and permanently after the first trigger when triggerOnceOnly is set.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Shock.UI;

namespace Shock.Dialogue
{
    /// <summary>
    /// Interactable script that triggers dialogue when player is within range and presses a key.
    /// Calculates distance to default Player object independent of collider triggers.
    /// </summary>
    public class DialogueTrigger : MonoBehaviour
    {
        /// <summary>
        /// Selects whether the dialogue starts when E is pressed while in range, or automatically
        /// when the in-range flag turns from false to true.
        /// </summary>
        public enum TriggerType
        {
            OnInteractKey = 0,
            OnTriggerEnter = 1
        }

        [Header("Dialogue Configuration")]
        [SerializeField] private DialogueData dialogueData;
        [SerializeField] private TriggerType triggerType = TriggerType.OnInteractKey;
        /// <summary>
        /// When set, the first successful TriggerDialogue call stops all further range checks and
        /// keeps the prompt hidden.
        /// </summary>
        [SerializeField] private bool triggerOnceOnly = false;

        [Header("Interaction Settings")]
        [SerializeField] private float interactRadius = 3.5f;
        /// <summary>
        /// When set, the player must also stand within maxFrontalAngle degrees of this object's
        /// flattened forward direction. For example, 60 gives a 120-degree cone.
        /// </summary>
        [SerializeField] private bool requireFrontalApproach;
        [SerializeField] private float maxFrontalAngle = 60f;
        [SerializeField] private string promptText = "[ E ]";
        [SerializeField] private string playerTag = "Player";
        /// <summary>
        /// If promptUI is assigned or found in a child, it takes precedence and interactionPrompt
        /// is ignored.
        /// </summary>
        [SerializeField] private InteractionPromptUI promptUI;
        [SerializeField] private GameObject interactionPrompt;

        /// <summary>
        /// Holds the last state applied by SetPlayerInRange, so show, hide and auto-trigger run
        /// only when the state changes.
        /// </summary>
        private bool isPlayerInRange = false;
        private bool hasBeenTriggered = false;
        private Transform playerTransform;

        private void Start()
        {
            if (promptUI == null)
            {
                promptUI = GetComponentInChildren<InteractionPromptUI>();
            }

            HidePrompt();
            FindPlayer();
        }

        private void FindPlayer()
        {
            // Tries the configured tag first and falls back to a scene object named "Player". A
            // miss leaves playerTransform null, and Update retries the search each frame.
            GameObject player = GameObject.FindWithTag(playerTag) ?? GameObject.Find("Player");
            if (player != null)
            {
                playerTransform = player.transform;
            }
        }

        private void ShowPrompt()
        {
            if (promptUI != null)
            {
                promptUI.Show(promptText);
                return;
            }

            if (interactionPrompt != null)
            {
                interactionPrompt.SetActive(true);
            }
        }

        private void HidePrompt()
        {
            if (promptUI != null)
            {
                promptUI.Hide();
                return;
            }

            if (interactionPrompt != null)
            {
                interactionPrompt.SetActive(false);
            }
        }

        /// <summary>
        /// The three early exits come before the distance check, so a finished once-only trigger, a
        /// just-ended dialogue or a running dialogue hides the prompt and ignores input.
        /// </summary>
        private void Update()
        {
            if (hasBeenTriggered && triggerOnceOnly)
            {
                SetPlayerInRange(false);
                return;
            }

            // Anti-spam: Ignore Update cycle if a dialogue ended less than 200ms ago
            if (Time.time - DialogueUI.LastDialogueEndTime < 0.2f)
            {
                SetPlayerInRange(false);
                return;
            }

            if (DialogueUI.Instance != null && DialogueUI.Instance.IsDialogueActive)
            {
                SetPlayerInRange(false);
                return;
            }

            // The search is repeated lazily, so a player spawned after Start is still picked up.
            if (playerTransform == null)
            {
                FindPlayer();
            }

            bool withinRange = false;
            if (playerTransform != null)
            {
                float distance = Vector3.Distance(transform.position, playerTransform.position);
                if (distance <= interactRadius)
                {
                    if (requireFrontalApproach)
                    {
                        Vector3 directionToPlayer = playerTransform.position - transform.position;
                        // The height difference is dropped so only the horizontal bearing counts.
                        // The radius check above still uses full 3D distance.
                        directionToPlayer.y = 0f;

                        // A player standing almost exactly on the pivot has no usable direction
                        // and is treated as out of range rather than normalizing a near-zero
                        // vector.
                        if (directionToPlayer.sqrMagnitude > 0.001f)
                        {
                            directionToPlayer.Normalize();

                            Vector3 npcForward = transform.forward;
                            npcForward.y = 0f;
                            npcForward.Normalize();

                            // Vector3.Angle returns 0 to 180 degrees. With maxFrontalAngle 60, a
                            // player 45 degrees off forward passes, while one directly to the side
                            // at 90 degrees does not.
                            float angle = Vector3.Angle(npcForward, directionToPlayer);
                            if (angle <= maxFrontalAngle)
                            {
                                withinRange = true;
                            }
                        }
                    }
                    else
                    {
                        withinRange = true;
                    }
                }
            }

            SetPlayerInRange(withinRange);

            // Uses the Input System keyboard directly. If no keyboard is present, Keyboard.current
            // is null and interaction is skipped.
            if (isPlayerInRange && triggerType == TriggerType.OnInteractKey)
            {
                var keyboard = Keyboard.current;
                if (keyboard != null && keyboard.eKey.wasPressedThisFrame)
                {
                    TriggerDialogue();
                }
            }
        }

        /// <summary>
        /// Edge-triggered: repeated calls with the same value do nothing. As a result, an
        /// OnTriggerEnter trigger fires once per entry into range, not every frame.
        /// </summary>
        private void SetPlayerInRange(bool state)
        {
            if (isPlayerInRange == state) return;

            isPlayerInRange = state;

            if (isPlayerInRange)
            {
                ShowPrompt();

                // Because range is forced false during a dialogue and for 0.2 s after it, a player
                // still in range afterwards produces a new false-to-true edge. An OnTriggerEnter
                // trigger therefore starts the dialogue again unless triggerOnceOnly is set.
                if (triggerType == TriggerType.OnTriggerEnter)
                {
                    TriggerDialogue();
                }
            }
            else
            {
                HidePrompt();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // ignored: range is handled via Update-based distance checks
        }

        /// <summary>
        /// Clears range immediately when a player-tagged or player-named collider leaves. The next
        /// Update still recomputes range from distance.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag(playerTag) || other.name == "Player")
            {
                SetPlayerInRange(false);
            }
        }

        /// <summary>
        /// Public so other scripts can start this dialogue directly. It marks the trigger as used
        /// and hides the prompt before handing the data to the shared DialogueUI. Either missing
        /// dependency logs a warning and changes no state.
        /// </summary>
        public void TriggerDialogue()
        {
            if (dialogueData == null)
            {
                Debug.LogWarning($"[DialogueTrigger] Cannot start dialogue on {gameObject.name}: DialogueData is null!");
                return;
            }

            if (DialogueUI.Instance == null)
            {
                Debug.LogWarning("[DialogueTrigger] Cannot start dialogue: DialogueUI.Instance is null! Make sure DialogueCanvas is active in scene.");
                return;
            }

            hasBeenTriggered = true;
            HidePrompt();
            Debug.Log($"[DialogueTrigger] Starting dialogue '{dialogueData.name}' from {gameObject.name}");
            DialogueUI.Instance.StartDialogue(dialogueData);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, interactRadius);

            if (requireFrontalApproach)
            {
                Gizmos.color = Color.cyan;
                Vector3 forward = transform.forward;
                // Rotates forward by plus and minus the angle about the world Y axis, drawing the
                // two edges of the frontal cone at the interact radius.
                Vector3 left = Quaternion.Euler(0, -maxFrontalAngle, 0) * forward;
                Vector3 right = Quaternion.Euler(0, maxFrontalAngle, 0) * forward;
                Gizmos.DrawRay(transform.position, left * interactRadius);
                Gizmos.DrawRay(transform.position, right * interactRadius);
            }
        }
    }
}
