using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections.Generic;

namespace Shock.Dialogue
{
    public class DialogueUI : MonoBehaviour
    {
        [Header("UI Panels & Controls")]
        [SerializeField] private GameObject dialoguePanel;
        /// <summary>
        /// Moved to its bottom by ScrollToBottom whenever content grows, so the newest card stays
        /// in view.
        /// </summary>
        [SerializeField] private ScrollRect historyScrollRect;
        /// <summary>
        /// Parent of every spawned NPC and player card; the card prefabs are searched for children
        /// named SpeakerNameText, SpeakerIcon and MessageText.
        /// </summary>
        [SerializeField] private Transform historyContentContainer;
        [SerializeField] private GameObject npcMessagePrefab;
        [SerializeField] private GameObject playerMessagePrefab;
        /// <summary>
        /// Hidden while a line is typing and while choice buttons are up; shown once a line is
        /// complete.
        /// </summary>
        [SerializeField] private GameObject continueIndicator;

        [Header("Choice Settings")]
        [SerializeField] private GameObject choicesPanel;
        [SerializeField] private Button choiceButtonPrefab;
        [SerializeField] private Transform choiceButtonContainer;

        /// <summary>
        /// Set by the first DialogueUI to run Awake; any later one destroys its own GameObject.
        /// </summary>
        public static DialogueUI Instance { get; private set; }

        // Events
        public static event System.Action OnDialogueStarted;
        /// <summary>
        /// OnDialogueStarted fires only when StartDialogue opens a closed panel, not when a choice
        /// chains into another dialogue; OnDialogueEnded fires on every EndDialogue call.
        /// </summary>
        public static event System.Action OnDialogueEnded;

        private DialogueData currentDialogue;
        /// <summary>
        /// Index into currentDialogue.lines of the line being typed or shown; reset to 0 by
        /// StartDialogue and compared with lines.Length - 1 to decide when choices appear.
        /// </summary>
        private int currentLineIndex = 0;
        /// <summary>
        /// True while TypeText runs; OnAdvanceInput then completes the line instead of moving on.
        /// </summary>
        private bool isTyping = false;
        private Coroutine typingCoroutine;
        /// <summary>
        /// Message text of the newest NPC card, kept so a skip can write the full line into it;
        /// null if the prefab has no MessageText child.
        /// </summary>
        private TextMeshProUGUI activeTypingTMP;
        /// <summary>
        /// Kept in display order, so index 0 is the choice that key 1 selects in Update.
        /// </summary>
        private readonly List<Button> activeChoiceButtons = new List<Button>();
        /// <summary>
        /// Every card created since the last new dialogue; chained dialogues keep appending, and
        /// ClearMessageHistory destroys them.
        /// </summary>
        private readonly List<GameObject> spawnedMessageCards = new List<GameObject>();
        /// <summary>
        /// Speaker of the previous card; a card from the same speaker hides its name (and for NPCs
        /// its icon). Empty means the next card always shows its header.
        /// </summary>
        private string lastSpeakerName = "";
        /// <summary>
        /// True in the pause between a picked choice and what follows it.
        /// </summary>
        private bool isChoicePending = false;

        /// <summary>
        /// A missing panel reads as never active, so Update then ignores all input.
        /// </summary>
        public bool IsDialogueActive => dialoguePanel != null && dialoguePanel.activeSelf;
        /// <summary>
        /// Time.time of the latest EndDialogue call; zero until one happens.
        /// </summary>
        public static float LastDialogueEndTime { get; private set; }

        private void Awake()
        {
            if (Instance == null) Instance = this;
            else { Destroy(gameObject); return; }

            // Both panels start hidden so the window stays closed until StartDialogue.
            if (dialoguePanel != null) dialoguePanel.SetActive(false);
            if (choicesPanel != null) choicesPanel.SetActive(false);
        }

        private void Update()
        {
            if (!IsDialogueActive) return;

            var kb = Keyboard.current;
            var mouse = Mouse.current;

            // Клавиатурный выбор выборов: 1, 2, 3, 4
            if (choicesPanel != null && choicesPanel.activeSelf && kb != null && activeChoiceButtons.Count > 0)
            {
                // The first matching key in this chain wins. After a button's onClick runs, the
                // return keeps the same frame's E, Space or click from also reaching
                // OnAdvanceInput. A digit with no matching button falls through, and the advance
                // below does nothing because the choices panel is still open.
                if (kb.digit1Key.wasPressedThisFrame || kb.numpad1Key.wasPressedThisFrame)
                {
                    if (activeChoiceButtons.Count >= 1 && activeChoiceButtons[0] != null) { activeChoiceButtons[0].onClick.Invoke(); return; }
                }
                else if (kb.digit2Key.wasPressedThisFrame || kb.numpad2Key.wasPressedThisFrame)
                {
                    if (activeChoiceButtons.Count >= 2 && activeChoiceButtons[1] != null) { activeChoiceButtons[1].onClick.Invoke(); return; }
                }
                else if (kb.digit3Key.wasPressedThisFrame || kb.numpad3Key.wasPressedThisFrame)
                {
                    if (activeChoiceButtons.Count >= 3 && activeChoiceButtons[2] != null) { activeChoiceButtons[2].onClick.Invoke(); return; }
                }
                else if (kb.digit4Key.wasPressedThisFrame || kb.numpad4Key.wasPressedThisFrame)
                {
                    if (activeChoiceButtons.Count >= 4 && activeChoiceButtons[3] != null) { activeChoiceButtons[3].onClick.Invoke(); return; }
                }
            }

            // Продолжение диалога: E, Пробел или ЛКМ
            if ((kb != null && (kb.eKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame)) ||
                (mouse != null && mouse.leftButton.wasPressedThisFrame))
            {
                OnAdvanceInput();
            }
        }

        public void StartDialogue(DialogueData dialogue)
        {
            // Null or line-less data is ignored, leaving any running dialogue untouched.
            if (dialogue == null || dialogue.lines == null || dialogue.lines.Length == 0) return;

            // The panel is already open only when a choice chains into nextDialogue; then history
            // and the speaker header state carry over, so the chained lines continue the same
            // conversation.
            bool isNew = !IsDialogueActive;
            if (isNew)
            {
                lastSpeakerName = "";
                ClearMessageHistory();
            }

            currentDialogue = dialogue;
            currentLineIndex = 0;

            if (dialoguePanel != null) dialoguePanel.SetActive(true);

            if (isNew) OnDialogueStarted?.Invoke();

            DisplayLine(currentDialogue.lines[currentLineIndex]);
        }

        private void DisplayLine(DialogueLine line)
        {
            // Removes leftover buttons and hides the choice panel before the new line starts.
            ClearChoices();

            if (line.voiceClip != null)
            {
                // Played as a one-shot at the main camera, or at the world origin without one;
                // nothing here stops it when the line is skipped or the next one starts.
                AudioSource.PlayClipAtPoint(line.voiceClip, Camera.main != null ? Camera.main.transform.position : Vector3.zero);
            }

            // Stops a previous typing run so two coroutines never write into cards at once.
            if (typingCoroutine != null) StopCoroutine(typingCoroutine);

            TextMeshProUGUI newCardText = SpawnNPCCard(line.speakerName, line.speakerIcon);
            activeTypingTMP = newCardText;

            typingCoroutine = StartCoroutine(TypeText(newCardText, line.text, line.typingSpeed));
        }

        private TextMeshProUGUI SpawnNPCCard(string speakerName, Sprite icon)
        {
            if (npcMessagePrefab == null || historyContentContainer == null) return null;

            GameObject card = Instantiate(npcMessagePrefab, historyContentContainer);
            card.SetActive(true);
            spawnedMessageCards.Add(card);

            // Example: lines from A, A, B give cards with header, without header, with header; a
            // player card in between resets this because it sets the name to the player label.
            bool showNameAndIcon = string.IsNullOrEmpty(lastSpeakerName) || speakerName != lastSpeakerName;
            lastSpeakerName = speakerName;

            Transform nameTransform = card.transform.Find("SpeakerNameText");
            TextMeshProUGUI nameTMP = nameTransform != null ? nameTransform.GetComponent<TextMeshProUGUI>() : null;
            if (nameTMP != null)
            {
                if (showNameAndIcon)
                {
                    nameTMP.text = speakerName;
                    nameTMP.gameObject.SetActive(true);
                }
                else
                {
                    nameTMP.gameObject.SetActive(false);
                }
            }

            Transform iconTransform = card.transform.Find("SpeakerIcon");
            Image iconImg = iconTransform != null ? iconTransform.GetComponent<Image>() : null;
            if (iconImg != null)
            {
                // The icon needs both a sprite and a shown header; a line with no sprite hides the
                // icon slot.
                if (icon != null && showNameAndIcon)
                {
                    iconImg.sprite = icon;
                    iconImg.gameObject.SetActive(true);
                }
                else
                {
                    iconImg.gameObject.SetActive(false);
                }
            }

            Transform msgTransform = card.transform.Find("MessageText");
            TextMeshProUGUI messageTMP = msgTransform != null ? msgTransform.GetComponent<TextMeshProUGUI>() : null;
            if (messageTMP != null)
            {
                // Left blank until TypeText starts filling it.
                messageTMP.text = "";
            }

            // NPC cards fade in over 0.20 s, player cards over 0.25 s.
            StartCoroutine(FadeInCard(card, 0.20f));
            ScrollToBottom();
            
            // Null when the prefab lacks MessageText; TypeText and the skip path both check for
            // that.
            return messageTMP;
        }

        private void SpawnPlayerCard(string choiceText)
        {
            if (playerMessagePrefab == null || historyContentContainer == null) return;

            // The player name is hidden only when the previous card was also the player's.
            bool showName = string.IsNullOrEmpty(lastSpeakerName) || lastSpeakerName != "Вы";
            lastSpeakerName = "Вы";

            GameObject card = Instantiate(playerMessagePrefab, historyContentContainer);
            card.SetActive(true);
            spawnedMessageCards.Add(card);

            Transform nameTransform = card.transform.Find("SpeakerNameText");
            TextMeshProUGUI nameTMP = nameTransform != null ? nameTransform.GetComponent<TextMeshProUGUI>() : null;
            if (nameTMP != null)
            {
                if (showName)
                {
                    nameTMP.text = "Вы";
                    nameTMP.gameObject.SetActive(true);
                }
                else
                {
                    nameTMP.gameObject.SetActive(false);
                }
            }

            Transform msgTransform = card.transform.Find("MessageText");
            TextMeshProUGUI messageTMP = msgTransform != null ? msgTransform.GetComponent<TextMeshProUGUI>() : null;
            if (messageTMP != null)
            {
                messageTMP.text = $"\"{choiceText}\"";
            }

            StartCoroutine(FadeInCard(card, 0.25f));
            ScrollToBottom();
        }

        /// <summary>
        /// Fades a card from transparent to opaque and grows it from 96% to full size over duration
        /// seconds, adding a CanvasGroup if the prefab has none.
        /// </summary>
        private IEnumerator FadeInCard(GameObject card, float duration)
        {
            if (card == null) yield break;

            CanvasGroup cg = card.GetComponent<CanvasGroup>();
            if (cg == null) cg = card.AddComponent<CanvasGroup>();

            cg.alpha = 0f;
            Vector3 startScale = new Vector3(0.96f, 0.96f, 1f);
            Vector3 endScale = Vector3.one;
            card.transform.localScale = startScale;

            float elapsed = 0f;
            while (elapsed < duration)
            {
                // The card can be destroyed mid-fade by ClearMessageHistory; this check ends the
                // coroutine then.
                if (card == null) yield break;
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                // Smooth ease-in-out curve
                float smoothT = t * t * (3f - 2f * t);

                // Smoothstep: t = 0.25 gives 0.15625 and t = 0.5 gives 0.5, so the change is slow
                // at both ends.
                if (cg != null) cg.alpha = smoothT;
                if (card != null) card.transform.localScale = Vector3.Lerp(startScale, endScale, smoothT);

                // Scrolling each frame follows the layout as the card's scale changes.
                ScrollToBottom();
                yield return null;
            }

            // Sets the end values directly, which also covers a zero duration where the loop never
            // runs.
            if (cg != null) cg.alpha = 1f;
            if (card != null) card.transform.localScale = endScale;
            ScrollToBottom();
        }

        /// <summary>
        /// Reveals targetText one character per delay into the card, then re-enables the continue
        /// indicator and, on the last line, opens the choices.
        /// </summary>
        private IEnumerator TypeText(TextMeshProUGUI targetTmp, string targetText, float speed)
        {
            isTyping = true;
            if (continueIndicator != null) continueIndicator.SetActive(false);

            // A speed of zero or less falls back to 0.03 s per character; a 40-character line at
            // 0.03 takes at least 1.2 s, since each wait lasts at least one frame.
            float delay = speed > 0 ? speed : 0.03f;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            foreach (char letter in targetText)
            {
                sb.Append(letter);
                if (targetTmp != null)
                {
                    // Rewrites the whole text in quotes each step, so both quote marks are visible
                    // from the first letter.
                    targetTmp.text = $"\"{sb}\"";
                }
                ScrollToBottom();
                yield return new WaitForSeconds(delay);
            }

            if (targetTmp != null)
            {
                // Also covers empty text, where the loop never runs and the card shows just the
                // two quotes.
                targetTmp.text = $"\"{targetText}\"";
            }
            
            isTyping = false;
            if (continueIndicator != null) continueIndicator.SetActive(true);
            ScrollToBottom();

            // Если это последняя реплика и есть выборы — показываем их посреди истории
            if (currentLineIndex == currentDialogue.lines.Length - 1 && currentDialogue.choices != null && currentDialogue.choices.Length > 0)
            {
                // Choices open only after the last line is complete; OnAdvanceInput repeats this
                // check for a skipped line, and earlier lines just wait for advance input.
                ShowChoices(currentDialogue.choices);
            }
        }

        /// <summary>
        /// Two-stage advance: a press during typing completes the line, the next press moves on.
        /// </summary>
        private void OnAdvanceInput()
        {
            if (isTyping)
            {
                // Stopping the coroutine skips its own ending, so the steps below redo it: full
                // text, flags, indicator and the choice check.
                if (typingCoroutine != null) StopCoroutine(typingCoroutine);

                DialogueLine currentLine = currentDialogue.lines[currentLineIndex];
                if (activeTypingTMP != null) activeTypingTMP.text = $"\"{currentLine.text}\"";
                
                isTyping = false;
                if (continueIndicator != null) continueIndicator.SetActive(true);
                ScrollToBottom();

                if (currentLineIndex == currentDialogue.lines.Length - 1 && currentDialogue.choices != null && currentDialogue.choices.Length > 0)
                {
                    ShowChoices(currentDialogue.choices);
                }
            }
            else
            {
                // Если видны выборы, клавиша продолжения не должна пропускать!
                // The same holds in the pause after a pick, when the choices are already hidden.
                if ((choicesPanel != null && choicesPanel.activeSelf) || isChoicePending) return;

                currentLineIndex++;

                // Moving past the last line ends the dialogue; a last line with choices never
                // reaches here because the open panel or pending pick returns above.
                if (currentLineIndex < currentDialogue.lines.Length)
                {
                    DisplayLine(currentDialogue.lines[currentLineIndex]);
                }
                else
                {
                    EndDialogue();
                }
            }
        }

        private void ShowChoices(DialogueChoice[] choices)
        {
            ClearChoices();

            // Must come after ClearChoices, which hides the panel.
            if (choicesPanel != null) choicesPanel.SetActive(true);
            if (continueIndicator != null) continueIndicator.SetActive(false);

            if (choiceButtonPrefab == null || choiceButtonContainer == null) return;

            for (int i = 0; i < choices.Length; i++)
            {
                DialogueChoice choice = choices[i];
                Button btn = Instantiate(choiceButtonPrefab, choiceButtonContainer);
                btn.gameObject.SetActive(true);

                TextMeshProUGUI btnText = btn.GetComponentInChildren<TextMeshProUGUI>();
                if (btnText != null) 
                {
                    btnText.enableWordWrapping = true;
                    btnText.overflowMode = TextOverflowModes.Overflow;
                    // For index 0 the label reads a coloured "1." then the quoted text, matching
                    // the key that selects it in Update.
                    btnText.text = $"<color=#E06D53>{i + 1}.</color>  \"{choice.choiceText}\"";
                }

                // Обеспечиваем авторастягивание кнопки по высоте текста (автоперенос)
                ContentSizeFitter fitter = btn.GetComponent<ContentSizeFitter>();
                if (fitter == null) fitter = btn.gameObject.AddComponent<ContentSizeFitter>();
                // Preferred-size vertical fitting with word wrap lets long choice text grow the
                // button's height, never below 45 units.
                fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

                LayoutElement layout = btn.GetComponent<LayoutElement>();
                if (layout == null) layout = btn.gameObject.AddComponent<LayoutElement>();
                layout.minHeight = 45;

                var selectedChoice = choice;
                // The lambda captures this iteration's choice, so each button reports its own.
                btn.onClick.AddListener(() => OnChoiceSelected(selectedChoice));
                activeChoiceButtons.Add(btn);
            }

            ScrollToBottom();
        }

        private void OnChoiceSelected(DialogueChoice choice)
        {
            ClearChoices();
            if (choicesPanel != null) choicesPanel.SetActive(false);

            // Set before the coroutine starts so advance input is ignored through the whole 0.35 s
            // pause.
            isChoicePending = true;
            StartCoroutine(ProcessChoiceSelection(choice));
        }

        /// <summary>
        /// Shows the player's reply card, waits 0.35 s, then continues with nextDialogue, which
        /// keeps the history since the panel is still open, or closes the window.
        /// </summary>
        private IEnumerator ProcessChoiceSelection(DialogueChoice choice)
        {
            // Визуализация: добавляем карточку игрока с выбранным текстом
            SpawnPlayerCard(choice.choiceText);

            yield return new WaitForSeconds(0.35f);
            // Cleared before StartDialogue so the chained dialogue's lines respond to input.
            isChoicePending = false;

            if (choice.nextDialogue != null) StartDialogue(choice.nextDialogue);
            else EndDialogue();
        }

        private void ClearChoices()
        {
            foreach (Button b in activeChoiceButtons)
            {
                // Destroy is deferred to the frame's end, but clearing the list right away keeps
                // number keys from reaching old buttons.
                if (b != null) Destroy(b.gameObject);
            }
            activeChoiceButtons.Clear();
            if (choicesPanel != null) choicesPanel.SetActive(false);
        }

        private void ClearMessageHistory()
        {
            foreach (GameObject card in spawnedMessageCards)
            {
                if (card != null) Destroy(card);
            }
            spawnedMessageCards.Clear();
        }

        private void ScrollToBottom()
        {
            if (historyScrollRect != null)
            {
                // Forces a layout pass so the content height includes new or resized cards; 0 is
                // the bottom of a vertical ScrollRect.
                Canvas.ForceUpdateCanvases();
                historyScrollRect.verticalNormalizedPosition = 0f;
            }
        }

        /// <summary>
        /// Closes the window from any state; message cards stay in the hidden panel until the next
        /// new dialogue clears them.
        /// </summary>
        public void EndDialogue()
        {
            if (typingCoroutine != null) StopCoroutine(typingCoroutine);
            isTyping = false;
            ClearChoices();

            if (dialoguePanel != null) dialoguePanel.SetActive(false);
            currentDialogue = null;
            LastDialogueEndTime = Time.time;

            OnDialogueEnded?.Invoke();
        }
    }
}
