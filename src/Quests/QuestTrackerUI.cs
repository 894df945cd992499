/*
 * A quest HUD drawn with immediate-mode GUI. A single persistent instance shows the active main
 * quest title and current objective in a card at a fixed screen offset. The instance is created
 * automatically after the first scene load if none exists, and duplicates destroy themselves in
 * Awake. Title and objective are cached strings updated from QuestManager's static events. If both
 * are empty, OnGUI pulls them from the manager again. Drawing is skipped entirely during the intro
 * sequence or an active dialogue, and styles are built lazily on the first draw.
 */
using UnityEngine;
using Shock.Dialogue;
using Shock.UI;

namespace Shock.Quests
{
    /// <summary>
    /// Floating HUD that displays the currently active main quest and top objective
    /// in the top-left corner of the screen. Hidden automatically during cutscenes/dialogues.
    /// </summary>
    public class QuestTrackerUI : MonoBehaviour
    {
        /// <summary>
        /// Holds the single surviving tracker. AutoInitialize and Awake both assign it, and any
        /// later copy is destroyed.
        /// </summary>
        private static QuestTrackerUI instance;

        [Header("Settings")]
        [SerializeField] private bool showHUD = true;
        /// <summary>
        /// Pixel position of the card's top-left corner, measured from the screen's top-left as
        /// OnGUI coordinates are.
        /// </summary>
        [SerializeField] private Vector2 positionOffset = new Vector2(20, 20);

        // Cached state
        private string currentQuestTitle = "";
        /// <summary>
        /// These cached strings are the only source OnGUI draws from. If both are empty, nothing is
        /// drawn until a fetch fills them.
        /// </summary>
        private string currentObjectiveText = "";

        // Styles
        private GUIStyle titleStyle;
        private GUIStyle titleShadowStyle;
        private GUIStyle objectiveStyle;
        private GUIStyle objectiveShadowStyle;
        private GUIStyle cardBackgroundStyle;

        /// <summary>
        /// A 1×1 white texture used as the card background, so GUI.color alone decides the card's
        /// final tint and alpha.
        /// </summary>
        private Texture2D bgTexture;

        // ---------------- AUTO-INITIALIZE ----------------
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoInitialize()
        {
            // Runs once after the first scene loads. If the tracker already exists, it returns.
            // Otherwise it reuses a scene copy, or creates a persistent host object whose Awake
            // registers it.
            if (instance != null) return;

            QuestTrackerUI existing = FindFirstObjectByType<QuestTrackerUI>();
            if (existing == null)
            {
                GameObject hudObj = new GameObject("[QuestTrackerUI]");
                existing = hudObj.AddComponent<QuestTrackerUI>();
                DontDestroyOnLoad(hudObj);
            }
            instance = existing;
        }

        /// <summary>
        /// Keeps the first instance alive across scene loads. Any other copy destroys its own
        /// GameObject before creating a texture.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            CreateBgTexture();
        }

        /// <summary>
        /// Handlers are subscribed only while enabled and removed in OnDisable, so a destroyed
        /// duplicate leaves no dangling handlers on the static events.
        /// </summary>
        private void OnEnable()
        {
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

        /// <summary>
        /// Catches a quest that was already active before this tracker subscribed to the events.
        /// </summary>
        private void Start()
        {
            FetchActiveQuestFromManager();
        }

        private void FetchActiveQuestFromManager()
        {
            if (QuestManager.Instance != null)
            {
                // If no main quest is active, or the manager is missing, the cached strings stay
                // unchanged.
                QuestData q = QuestManager.Instance.GetActiveMainQuest();
                if (q != null)
                {
                    currentQuestTitle = q.title;
                    currentObjectiveText = QuestManager.Instance.GetCurrentObjectiveText();
                }
            }
        }

        // ---------------- EVENT HANDLERS ----------------

        private void HandleQuestStarted(QuestData quest)
        {
            if (quest != null)
            {
                currentQuestTitle = quest.title;
                currentObjectiveText = QuestManager.Instance != null ? QuestManager.Instance.GetCurrentObjectiveText() : "";
            }
        }

        /// <summary>
        /// Each field is updated independently, so a null step keeps the previous objective text
        /// visible.
        /// </summary>
        private void HandleQuestStepAdvanced(QuestData quest, int stepIdx, QuestStep step)
        {
            if (quest != null)
            {
                currentQuestTitle = quest.title;
            }
            if (step != null)
            {
                currentObjectiveText = step.objectiveText;
            }
        }

        private void HandleQuestCompleted(QuestData quest)
        {
            // Replaces the title with a completion-labelled version and the objective with fixed
            // completion text. These stay on screen until another quest starts or advances.
            currentQuestTitle = quest != null ? $"[Завершено] {quest.title}" : "Квест завершен";
            currentObjectiveText = "Все задачи выполнены!";
        }

        // ---------------- RENDERING ----------------

        private void OnGUI()
        {
            if (!showHUD) return;

            // Auto-hide conditions:
            if (IntroSequenceUI.IsIntroActive) return;
            if (DialogueUI.Instance != null && DialogueUI.Instance.IsDialogueActive) return;

            // Lazy recovery: when nothing is cached, such as when the manager appeared after
            // Start, the manager is queried again every GUI pass until data exists.
            if (string.IsNullOrEmpty(currentQuestTitle) && string.IsNullOrEmpty(currentObjectiveText))
            {
                FetchActiveQuestFromManager();
                if (string.IsNullOrEmpty(currentQuestTitle) && string.IsNullOrEmpty(currentObjectiveText))
                {
                    return;
                }
            }

            // Styles must be created here because GUI.skin can only be accessed during OnGUI.
            InitStylesIfNeeded();

            float padding = 12f;
            // Card width is 28% of screen width, limited to 260 to 420 px. At 1920 px, 537.6
            // clamps to 420, giving a content width of 420 − 24 = 396. At 800 px, 224 is raised to
            // 260.
            float boxWidth = Mathf.Clamp(Screen.width * 0.28f, 260f, 420f);
            float contentWidth = boxWidth - (padding * 2);

            string formattedTitle = $"★  {currentQuestTitle}";
            string formattedObjective = string.IsNullOrEmpty(currentObjectiveText) ? "" : $"•  {currentObjectiveText}";

            float titleHeight = titleStyle.CalcHeight(new GUIContent(formattedTitle), contentWidth);
            float objectiveHeight = string.IsNullOrEmpty(formattedObjective) ? 0f : objectiveStyle.CalcHeight(new GUIContent(formattedObjective), contentWidth);
            // Height is padding, the title, an optional 6 px gap plus objective, then padding. A
            // 24 px title with a 40 px objective gives 12 + 24 + 6 + 40 + 12 = 94 px.
            float boxHeight = padding + titleHeight + (objectiveHeight > 0 ? 6f + objectiveHeight : 0f) + padding;

            Rect boxRect = new Rect(positionOffset.x, positionOffset.y, boxWidth, boxHeight);

            // Draw background
            Color prevColor = GUI.color;
            // The semi-transparent dark tint multiplies the white background texture and is
            // restored before text is drawn.
            GUI.color = new Color(0.08f, 0.09f, 0.12f, 0.78f);
            GUI.Box(boxRect, GUIContent.none, cardBackgroundStyle);
            GUI.color = prevColor;

            // Draw Title
            Rect titleRect = new Rect(boxRect.x + padding, boxRect.y + padding, contentWidth, titleHeight);
            GUI.color = new Color(0f, 0f, 0f, 0.8f);
            // Each label is drawn twice, first as a dark copy offset by 1.5 px as a drop shadow,
            // then in its own colour on top.
            GUI.Label(new Rect(titleRect.x + 1.5f, titleRect.y + 1.5f, titleRect.width, titleRect.height), formattedTitle, titleShadowStyle);
            GUI.color = new Color(1f, 0.84f, 0.22f, 1f); // Gold color
            GUI.Label(titleRect, formattedTitle, titleStyle);

            // Draw Objective
            if (objectiveHeight > 0)
            {
                Rect objectiveRect = new Rect(boxRect.x + padding, titleRect.yMax + 6f, contentWidth, objectiveHeight);
                GUI.color = new Color(0f, 0f, 0f, 0.8f);
                GUI.Label(new Rect(objectiveRect.x + 1.5f, objectiveRect.y + 1.5f, objectiveRect.width, objectiveRect.height), formattedObjective, objectiveShadowStyle);
                GUI.color = new Color(0.95f, 0.96f, 0.98f, 0.95f);
                GUI.Label(objectiveRect, formattedObjective, objectiveStyle);
            }

            // Restores the colour in effect before this pass, so other OnGUI drawers are not
            // tinted.
            GUI.color = prevColor;
        }

        private void InitStylesIfNeeded()
        {
            if (titleStyle == null)
            {
                // Font sizes scale with screen height at first build, with minimums. At 1080 px
                // the title is round(23.76) = 24 and the objective round(19.44) = 19. At 600 px
                // they fall back to 15 and 13. Styles are never rebuilt, so later resolution
                // changes keep these sizes.
                int titleSize = Mathf.Max(15, Mathf.RoundToInt(Screen.height * 0.022f));
                int objSize = Mathf.Max(13, Mathf.RoundToInt(Screen.height * 0.018f));

                titleStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = titleSize,
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.UpperLeft,
                    wordWrap = true
                };
                titleShadowStyle = new GUIStyle(titleStyle) { fontStyle = FontStyle.Bold };

                objectiveStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = objSize,
                    fontStyle = FontStyle.Normal,
                    alignment = TextAnchor.UpperLeft,
                    wordWrap = true
                };
                objectiveShadowStyle = new GUIStyle(objectiveStyle) { fontStyle = FontStyle.Normal };

                cardBackgroundStyle = new GUIStyle(GUI.skin.box);
                // bgTexture is created in Awake, so it normally exists here. If it is missing, the
                // card keeps the skin's default box background.
                if (bgTexture != null)
                {
                    cardBackgroundStyle.normal.background = bgTexture;
                }
            }
        }

        private void CreateBgTexture()
        {
            if (bgTexture == null)
            {
                bgTexture = new Texture2D(1, 1);
                bgTexture.SetPixel(0, 0, Color.white);
                bgTexture.Apply();
            }
        }

        /// <summary>
        /// The runtime-created texture is not owned by the GameObject, so it is destroyed
        /// explicitly along with the tracker.
        /// </summary>
        private void OnDestroy()
        {
            if (bgTexture != null)
            {
                Destroy(bgTexture);
            }
        }
    }
}
