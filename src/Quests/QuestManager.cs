/*
 * Keeps quest runtime state for the game and moves the active quest through its steps. QuestData
 * assets are registered into a map keyed by questId, each holding a QuestProgress; StartQuest,
 * AdvanceQuestStep and CompleteQuest change that progress and raise the static events that other
 * code listens to. Lightning-target hits and the intro's end arrive as static events and feed the
 * same path. Only one quest at a time is "active main": the hit counter, GetCurrentObjectiveText
 * and target steps all read it. The lightning flag is static and set by step flags or by
 * SetLightningUnlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shock.Dialogue;
using Shock.Abilities;

namespace Shock.Quests
{
    /// <summary>
    /// Core singleton global manager tracking quest sequences and active missions.
    /// Dynamically initializes in-scene via [RuntimeInitializeOnLoadMethod].
    /// </summary>
    public class QuestManager : MonoBehaviour
    {
        /// <summary>
        /// Set by whichever runs first, AutoInitialize or Awake; a second manager destroys itself
        /// in Awake.
        /// </summary>
        public static QuestManager Instance { get; private set; }

        public static event Action<QuestData> OnQuestStarted;
        public static event Action<QuestData, int, QuestStep> OnQuestStepAdvanced;
        public static event Action<QuestData> OnQuestCompleted;
        public static event Action<bool> OnLightningAbilityUnlocked;

        [Header("Default Auto-Started Quests")]
        [SerializeField] private List<QuestData> initialQuests = new List<QuestData>();

        /// <summary>
        /// Keyed by questId; a quest with an empty or null id is never added, so it cannot be
        /// started or tracked.
        /// </summary>
        private readonly Dictionary<string, QuestProgress> questProgressMap = new Dictionary<string, QuestProgress>();
        /// <summary>
        /// The quest most recently passed to StartQuest; it is not cleared on completion.
        /// </summary>
        private QuestData activeMainQuest;
        public static bool IsLightningUnlocked { get; private set; } = false;
        /// <summary>
        /// One shared counter for the active quest's current step, reset whenever that step
        /// changes.
        /// </summary>
        private int currentTargetHitCount = 0;

        /// <summary>
        /// Runs after the first scene loads; when no manager is in the scene, AddComponent runs
        /// Awake at once, which sets Instance and loads all quests before this method assigns
        /// Instance again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoInitialize()
        {
            if (Instance != null) return;

            QuestManager localManager = FindFirstObjectByType<QuestManager>();
            if (localManager == null)
            {
                GameObject go = new GameObject("[QuestManager]");
                localManager = go.AddComponent<QuestManager>();
                DontDestroyOnLoad(go);
            }
            Instance = localManager;
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
                
                // Only the first manager loads; quests with startOnGameStart are started here,
                // before Start runs initialQuests.
                LoadAllQuests();
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }

        private void Start()
        {
            // Each quest started here replaces activeMainQuest, so the last non-null entry in the
            // list ends up active.
            foreach (var q in initialQuests)
            {
                if (q != null)
                {
                    StartQuest(q);
                }
            }
        }

        public void LoadAllQuests()
        {
            // Autodiscover and load all QuestData assets located in any Resources folder
            QuestData[] allQuests = Resources.LoadAll<QuestData>("");
            foreach (var q in allQuests)
            {
                if (q != null)
                {
                    RegisterQuestData(q);
                    // Each auto-start quest becomes active in load order, so the last one loaded
                    // stays activeMainQuest.
                    if (q.startOnGameStart)
                    {
                        StartQuest(q);
                    }
                }
            }
        }

        private void OnEnable()
        {
            Shock.UI.IntroSequenceUI.OnIntroEnded += HandleIntroEnded;
            LightningTarget.OnTargetHit += HandleTargetHit;
        }

        private void OnDisable()
        {
            Shock.UI.IntroSequenceUI.OnIntroEnded -= HandleIntroEnded;
            LightningTarget.OnTargetHit -= HandleTargetHit;
        }

        /// <summary>
        /// Hits count only while the active quest is in progress on a DestroyTargets step; other
        /// hits are ignored. With requiredTargetCount 3, the first two hits log 1/3 and 2/3, and
        /// the third resets the counter and advances. A count of 0 or less advances on the first
        /// hit.
        /// </summary>
        private void HandleTargetHit(LightningTarget target)
        {
            if (activeMainQuest != null && questProgressMap.TryGetValue(activeMainQuest.questId, out QuestProgress progress))
            {
                if (progress.State == QuestState.InProgress && progress.CurrentStep != null && progress.CurrentStep.stepType == QuestStepType.DestroyTargets)
                {
                    currentTargetHitCount++;
                    Debug.Log($"[QuestManager] Target hit! ({currentTargetHitCount}/{progress.CurrentStep.requiredTargetCount})");
                    
                    if (currentTargetHitCount >= progress.CurrentStep.requiredTargetCount)
                    {
                        currentTargetHitCount = 0;
                        AdvanceQuestStep(activeMainQuest.questId);
                    }
                }
            }
        }

        /// <summary>
        /// Starts only quests still NotStarted, so quests already begun or completed are left
        /// alone.
        /// </summary>
        private void HandleIntroEnded()
        {
            foreach (var kvp in questProgressMap)
            {
                if (kvp.Value.Data != null && kvp.Value.Data.startOnGameStart && kvp.Value.State == QuestState.NotStarted)
                {
                    StartQuest(kvp.Value.Data);
                }
            }
        }

        public void RegisterQuestData(QuestData questData)
        {
            if (questData == null || string.IsNullOrEmpty(questData.questId)) return;
            // A second asset with the same questId is ignored and the first one's progress is
            // kept.
            if (!questProgressMap.ContainsKey(questData.questId))
            {
                questProgressMap[questData.questId] = new QuestProgress(questData);
            }
        }

        /// <summary>
        /// Registers the quest if needed, so an asset not found by LoadAllQuests can still be
        /// started.
        /// </summary>
        public void StartQuest(QuestData questData)
        {
            if (questData == null || string.IsNullOrEmpty(questData.questId)) return;
            RegisterQuestData(questData);

            QuestProgress progress = questProgressMap[questData.questId];
            if (progress.State == QuestState.Completed) return; // Cannot restart completed missions

            progress.State = QuestState.InProgress;
            // Calling this on a quest already in progress restarts it from step 0.
            progress.CurrentStepIndex = 0;
            activeMainQuest = questData;
            currentTargetHitCount = 0;

            Debug.Log($"[QuestManager] Started Quest: '{questData.title}'");
            OnQuestStarted?.Invoke(questData);

            // A quest with no steps starts but fires no step event and applies no ability flags.
            if (progress.CurrentStep != null)
            {
                ApplyStepAbilityFlags(progress.CurrentStep);
                OnQuestStepAdvanced?.Invoke(questData, 0, progress.CurrentStep);
            }
        }

        /// <summary>
        /// Returns false for an unknown or not-in-progress quest. With three steps, advancing from
        /// index 2 makes it 3, which completes the quest and still returns true.
        /// </summary>
        public bool AdvanceQuestStep(string questId)
        {
            if (!questProgressMap.TryGetValue(questId, out QuestProgress progress)) return false;
            if (progress.State != QuestState.InProgress) return false;

            // Advance pointer
            progress.CurrentStepIndex++;
            // The counter is reset only when the advanced quest is the active one, since the
            // counter is shared by it alone.
            if (activeMainQuest != null && activeMainQuest.questId == questId) currentTargetHitCount = 0;

            // Reached the end of steps!
            if (progress.CurrentStepIndex >= progress.Data.steps.Length)
            {
                CompleteQuest(questId);
                return true;
            }

            Debug.Log($"[QuestManager] Advanced Quest '{progress.Data.title}' to step {progress.CurrentStepIndex}: '{progress.CurrentStep.objectiveText}'");
            ApplyStepAbilityFlags(progress.CurrentStep);
            OnQuestStepAdvanced?.Invoke(progress.Data, progress.CurrentStepIndex, progress.CurrentStep);
            return true;
        }

        /// <summary>
        /// Unlock wins when both flags are set; with neither set the current lightning state is
        /// kept.
        /// </summary>
        private void ApplyStepAbilityFlags(QuestStep step)
        {
            if (step == null) return;

            if (step.unlockLightningAbility)
            {
                SetLightningUnlocked(true);
            }
            else if (step.lockLightningAbility)
            {
                SetLightningUnlocked(false);
            }
        }

        /// <summary>
        /// Fires the event on every call, even when the value does not change.
        /// </summary>
        public void SetLightningUnlocked(bool unlocked)
        {
            IsLightningUnlocked = unlocked;
            Debug.Log($"[QuestManager] Lightning Ability Unlocked = {unlocked}");
            OnLightningAbilityUnlocked?.Invoke(unlocked);
        }

        /// <summary>
        /// Does not check the current state, so calling it again fires OnQuestCompleted again.
        /// </summary>
        public void CompleteQuest(string questId)
        {
            if (!questProgressMap.TryGetValue(questId, out QuestProgress progress)) return;
            progress.State = QuestState.Completed;

            Debug.Log($"[QuestManager] Completed Quest: '{progress.Data.title}'");
            OnQuestCompleted?.Invoke(progress.Data);
        }

        /// <summary>
        /// stepIndex is zero-based and matches only while the quest is in progress.
        /// </summary>
        public bool IsQuestStepActive(string questId, int stepIndex)
        {
            return questProgressMap.TryGetValue(questId, out QuestProgress progress) && 
                   progress.State == QuestState.InProgress && 
                   progress.CurrentStepIndex == stepIndex;
        }

        public bool IsQuestCompleted(string questId)
        {
            return questProgressMap.TryGetValue(questId, out QuestProgress progress) && progress.State == QuestState.Completed;
        }

        /// <summary>
        /// Returns null for an unknown id; the returned object is the live progress, so changing it
        /// changes what the manager sees.
        /// </summary>
        public QuestProgress GetQuestProgress(string questId)
        {
            questProgressMap.TryGetValue(questId, out QuestProgress progress);
            return progress;
        }

        public QuestData GetActiveMainQuest()
        {
            return activeMainQuest;
        }

        /// <summary>
        /// Empty once the active quest is completed, since activeMainQuest stays set but its state
        /// is no longer InProgress.
        /// </summary>
        public string GetCurrentObjectiveText()
        {
            if (activeMainQuest != null && questProgressMap.TryGetValue(activeMainQuest.questId, out QuestProgress progress))
            {
                if (progress.State == QuestState.InProgress && progress.CurrentStep != null)
                {
                    return progress.CurrentStep.objectiveText;
                }
            }
            return string.Empty;
        }
    }
}
