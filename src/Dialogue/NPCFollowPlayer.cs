/*
 * Makes an NPC walk after the player while a chosen quest sits in a given range of steps, and
 * stand still otherwise. Quest events from QuestManager, subscribed while the component is
 * enabled, switch following through SetFollowing, and Start applies the quest's current state
 * after looking up the player. Update moves the NPC on the horizontal plane with a start/stop
 * distance band, turns it toward the player, applies gravity through a CharacterController when
 * present, teleports it behind the player when too far away, and drives the animator's IsMoving
 * flag.
 */
using UnityEngine;
using Shock.Quests;

namespace Shock.Dialogue
{
    public class NPCFollowPlayer : MonoBehaviour
    {
        [Header("Follow Settings")]
        [SerializeField] private bool isFollowing = false;
        [SerializeField] private float followSpeed = 3.2f;
        [SerializeField] private float rotateSpeed = 10f;
        /// <summary>
        /// Centre of the walk band: with 2.5 the NPC starts walking at 3.0 or more and stops at 2.0
        /// or less, measured horizontally.
        /// </summary>
        [SerializeField] private float stoppingDistance = 2.5f;
        /// <summary>
        /// Above this horizontal distance the NPC is teleported instead of walking.
        /// </summary>
        [SerializeField] private float maxFollowDistance = 25f;

        [Header("Target & Tag")]
        [SerializeField] private string playerTag = "Player";
        [SerializeField] private Transform playerTransform;
        
        [Header("Quest Activation (Optional)")]
        [SerializeField] private QuestData questData;
        /// <summary>
        /// Following is on from startFollowStepIndex up to but not including stopFollowStepIndex;
        /// with 1 and 2 that is step 1 only.
        /// </summary>
        [SerializeField] private int startFollowStepIndex = 1; 
        [SerializeField] private int stopFollowStepIndex = 2;  // останавливается, когда на этапе 2

        [Header("Animation")]
        [SerializeField] private Animator animator;
        private static readonly int IsMovingHash = Animator.StringToHash("IsMoving");

        private CharacterController characterController;
        /// <summary>
        /// Changed only while walking, so gravity acts only during movement.
        /// </summary>
        private float verticalVelocity = 0f;
        private bool isCurrentlyWalking = false;

        private void Awake()
        {
            characterController = GetComponent<CharacterController>();

            if (animator == null)
            {
                // Ищем аниматор на объекте или дочерних (от динамически встроенной модели)
                // GetComponentInChildren looks on the object itself first; a ?? fallback would stop at
                // the fake null the editor returns and miss an animator on a child model.
                animator = GetComponentInChildren<Animator>();
            }

            // Отключаем RootMotion, чтобы корневые кости анимации не сорвали привязку модели к capsule
            if (animator != null)
            {
                animator.applyRootMotion = false;
            }
        }

        private void Start()
        {
            FindPlayer();
            // Runs after FindPlayer so an NPC whose quest is already at a follow step starts
            // following on load.
            CheckCurrentQuestState();
        }

        private void OnEnable()
        {
            // Paired with OnDisable so a disabled or destroyed NPC stops reacting to the static
            // quest events.
            QuestManager.OnQuestStarted += HandleQuestStarted;
            QuestManager.OnQuestStepAdvanced += HandleQuestStepAdvanced;
            QuestManager.OnQuestCompleted += HandleQuestCompleted;
        }

        private void OnDisable()
        {
            QuestManager.OnQuestStarted -= HandleQuestStarted;
            QuestManager.OnQuestStepAdvanced -= HandleQuestStepAdvanced;
            QuestManager.OnQuestCompleted -= HandleQuestCompleted;
        }

        private void FindPlayer()
        {
            if (playerTransform != null) return;

            // Tries the tag first, then an object named Player.
            GameObject player = GameObject.FindWithTag(playerTag) ?? GameObject.Find("Player");
            if (player != null)
            {
                playerTransform = player.transform;
            }
        }

        private void CheckCurrentQuestState()
        {
            if (questData != null && QuestManager.Instance != null)
            {
                // A quest that is not in progress leaves isFollowing as it was.
                QuestProgress progress = QuestManager.Instance.GetQuestProgress(questData.questId);
                if (progress != null && progress.State == QuestState.InProgress)
                {
                    // Example with 1 and 2: step 0 gives false, step 1 true, step 2 false.
                    SetFollowing(progress.CurrentStepIndex >= startFollowStepIndex && progress.CurrentStepIndex < stopFollowStepIndex);
                }
            }
        }

        private void HandleQuestStarted(QuestData quest)
        {
            if (questData != null && quest != null && quest.questId == questData.questId)
            {
                CheckCurrentQuestState();
            }
        }

        private void HandleQuestStepAdvanced(QuestData quest, int stepIdx, QuestStep step)
        {
            if (questData != null && quest != null && quest.questId == questData.questId)
            {
                // Uses the index passed with the event rather than re-reading progress.
                SetFollowing(stepIdx >= startFollowStepIndex && stepIdx < stopFollowStepIndex);
            }
        }

        private void HandleQuestCompleted(QuestData quest)
        {
            if (questData != null && quest != null && quest.questId == questData.questId)
            {
                SetFollowing(false);
            }
        }

        /// <summary>
        /// Resetting isCurrentlyWalking makes the NPC start from idle, so it walks only once the
        /// player passes the start threshold; turning off also drops IsMoving at once, because
        /// Update returns early afterwards.
        /// </summary>
        public void SetFollowing(bool follow)
        {
            isFollowing = follow;
            isCurrentlyWalking = false;
            if (!isFollowing && animator != null)
            {
                animator.SetBool(IsMovingHash, false);
            }
        }

        private void Update()
        {
            if (!isFollowing) return;

            if (playerTransform == null)
            {
                FindPlayer();
                // Retried every following frame, so a player that appears later is picked up.
                if (playerTransform == null) return;
            }

            Vector3 offset = playerTransform.position - transform.position;
            offset.y = 0f; // строго горизонтально (без наклонов и задержек при движении игрока по рельефу)

            float distance = offset.magnitude;

            // Телепорт за спину, если игрок убежал слишком далеко
            if (distance > maxFollowDistance)
            {
                // Places the NPC stoppingDistance behind the player's facing at the player's
                // height; the next frame measures about 2.5 units, inside the band, so it stays
                // idle.
                transform.position = playerTransform.position - (playerTransform.forward * stoppingDistance);
                isCurrentlyWalking = false;
                if (animator != null) animator.SetBool(IsMovingHash, false);
                return;
            }

            // --- Стабильный гистерезис дистанции (убирает задержки и дрожание Idle/Walk) ---
            float startWalkThreshold = stoppingDistance + 0.5f; // Начинаем идти, если отошли дальше 3.0м
            float stopWalkThreshold = stoppingDistance - 0.5f;  // Останавливаемся, когда подошли ближе 2.0м

            // Between the thresholds the previous state holds: at 2.7 units a walking NPC keeps
            // walking and an idle one stays idle.
            if (isCurrentlyWalking)
            {
                if (distance <= stopWalkThreshold)
                    isCurrentlyWalking = false;
            }
            else
            {
                if (distance >= startWalkThreshold)
                    isCurrentlyWalking = true;
            }

            // --- Движение ---
            if (isCurrentlyWalking && distance > 0.1f)
            {
                // The 0.1 lower bound keeps normalization and LookRotation away from a near-zero
                // vector.
                Vector3 direction = offset.normalized;

                // Поворот к игроку без наклонов
                Quaternion targetRotation = Quaternion.LookRotation(direction, Vector3.up);
                // Turns a fixed fraction of the remaining angle per frame; at 10 and 60 fps that
                // is about 17%.
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotateSpeed * Time.deltaTime);

                // Перемещение
                Vector3 moveVelocity = direction * followSpeed;

                if (characterController != null)
                {
                    if (characterController.isGrounded && verticalVelocity < 0f)
                    {
                        // A small constant downward push keeps the controller grounded instead of
                        // resetting to zero.
                        verticalVelocity = -2f;
                    }
                    else
                    {
                        verticalVelocity += Physics.gravity.y * Time.deltaTime;
                    }

                    moveVelocity.y = verticalVelocity;
                    characterController.Move(moveVelocity * Time.deltaTime);
                }
                else
                {
                    // Without a controller the NPC moves straight, with no gravity or collision.
                    transform.position += direction * (followSpeed * Time.deltaTime);
                }
            }

            // --- Обновление анимации локомоции ---
            if (animator != null)
            {
                // Written every following frame, so the flag tracks each change of the walk band.
                animator.SetBool(IsMovingHash, isCurrentlyWalking);
            }
        }
    }
}
