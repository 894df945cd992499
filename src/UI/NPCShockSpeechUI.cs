/*
 * Shows a world-space speech card above the NPC with a random phrase each time TriggerShockSpeech
 * is called. The canvas, background card and text are built in code on first use and then reused.
 * A coroutine fades the card in while raising it, holds it, then fades it out; a new trigger stops
 * the running one and restarts the animation from the base position. While the card is visible,
 * LateUpdate turns it to match the camera's rotation.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Shock.Abilities;

namespace Shock.UI
{
    /// <summary>
    /// Displays speech comments above NPC head when hit by electricity.
    /// Features a modern, polished speech card design with a fade-pop animation and upward hover.
    /// </summary>
    public class NPCShockSpeechUI : MonoBehaviour
    {
        /// <summary>
        /// Editable in the Inspector; an empty or null array makes TriggerShockSpeech do nothing.
        /// </summary>
        [Header("Shock Quotes Pool")]
        [SerializeField]
        private string[] shockPhrases = new[]
        {
            "Ааааа! Меня ударило током!",
            "Ой-ой-ой! Это что, молния?!",
            "Ай! За что?! Я просто гулял!",
            "Щиплет! Ты кто такой вообще?!",
            "Ааа! Опять разряд?!",
            "Черт! Волосы дыбом встали!",
            "Эй! Ты с ума сошел?!",
            "Ой, мамочки! Настоящее электричество!",
            "Ничего себе у тебя фокусы!",
            "А-а-а-а! Зато не усну теперь!"
        };

        [Header("Settings")]
        [SerializeField] private float displayDuration = 2.5f;
        [SerializeField] private float headOffset = 1.6f;
        /// <summary>
        /// Maps canvas units to world units: the 260-unit starting card width is 260 × 0.0075 =
        /// 1.95 units in the NPC's local space.
        /// </summary>
        [SerializeField] private float cardScale = 0.0075f; // World UI scale factor

        private Camera mainCamera;
        private GameObject speechCanvasObj;
        private CanvasGroup canvasGroup;
        private TextMeshProUGUI speechTextTMP;
        private Coroutine speechCoroutine;
        private string lastPhrase = "";

        private void Start()
        {
            mainCamera = Camera.main;
        }

        public void TriggerShockSpeech()
        {
            if (shockPhrases == null || shockPhrases.Length == 0) return;

            // Pick a random phrase, trying to avoid repeats
            string chosenPhrase = shockPhrases[Random.Range(0, shockPhrases.Length)];
            // On a repeat, a new random index is shifted by one and wrapped; with 10 phrases a
            // roll of 9 gives (9 + 1) % 10 = 0.
            if (shockPhrases.Length > 1 && chosenPhrase == lastPhrase)
            {
                chosenPhrase = shockPhrases[(Random.Range(0, shockPhrases.Length) + 1) % shockPhrases.Length];
            }
            lastPhrase = chosenPhrase;

            // The text is set after the canvas exists, so the first trigger both builds the card
            // and fills it.
            EnsureCanvasCreated();
            if (speechTextTMP != null)
            {
                speechTextTMP.text = chosenPhrase;
            }

            // Stopping the old routine before restarting keeps two routines from writing alpha and
            // position at once.
            if (speechCoroutine != null)
            {
                StopCoroutine(speechCoroutine);
            }
            speechCoroutine = StartCoroutine(PlaySpeechBubbleRoutine());
        }

        private void EnsureCanvasCreated()
        {
            // Built once per NPC; later calls reuse the same objects.
            if (speechCanvasObj != null) return;

            // Create world-space canvas GameObject
            speechCanvasObj = new GameObject("ShockSpeechCanvas");
            speechCanvasObj.transform.SetParent(transform, false);
            // Anchors the card headOffset units above the NPC's origin; the speech routine resets
            // to this same position.
            speechCanvasObj.transform.localPosition = new Vector3(0f, headOffset, 0f);
            speechCanvasObj.transform.localScale = Vector3.one * cardScale;

            // Create Canvas component
            Canvas canvas = speechCanvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            // A high sorting order helps the card draw above other world-space canvases.
            canvas.sortingOrder = 100;

            // Create CanvasGroup for fade control
            canvasGroup = speechCanvasObj.AddComponent<CanvasGroup>();
            // Starts hidden, which also keeps LateUpdate from rotating it until the speech routine
            // fades it in.
            canvasGroup.alpha = 0f;

            // ----- 1. Background Card Panel -----
            GameObject bgObj = new GameObject("CardBackground");
            bgObj.transform.SetParent(speechCanvasObj.transform, false);
            Image bgImage = bgObj.AddComponent<Image>();
            bgImage.color = new Color(0.08f, 0.1f, 0.16f, 0.92f); // Dark premium glass card

            RectTransform bgRT = bgObj.GetComponent<RectTransform>();
            // Only the starting size: the content size fitter then resizes the card to its
            // layout's preferred size around the text.
            bgRT.sizeDelta = new Vector2(260f, 65f); // Fixed width baseline for world scale

            // Add smooth layout group inside the card
            HorizontalLayoutGroup hlg = bgObj.AddComponent<HorizontalLayoutGroup>();
            hlg.padding = new RectOffset(10, 10, 6, 6);
            hlg.childAlignment = TextAnchor.MiddleCenter;

            // Content size fitter to adjust card dynamically to text
            ContentSizeFitter fitter = bgObj.AddComponent<ContentSizeFitter>();
            // Preferred size, with the layout group's 10/6 padding, makes the card grow and shrink
            // with the phrase length.
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // ----- 2. Text Object -----
            GameObject textObj = new GameObject("SpeechText");
            textObj.transform.SetParent(bgObj.transform, false);
            speechTextTMP = textObj.AddComponent<TextMeshProUGUI>();
            speechTextTMP.fontSize = 15f; // Scaled to 15pt for the 0.0075 world unit scale
            speechTextTMP.fontStyle = FontStyles.Bold;
            speechTextTMP.color = new Color(1f, 0.92f, 0.4f, 1f); // Golden yellow high-contrast text
            speechTextTMP.alignment = TextAlignmentOptions.Center;
            speechTextTMP.enableWordWrapping = true;

            // Set TMP fallback font asset
            TMP_FontAsset defaultFont = TMP_Settings.defaultFontAsset;
            // Without a default TMP font asset the text keeps whatever font the component starts
            // with.
            if (defaultFont != null)
            {
                speechTextTMP.font = defaultFont;
            }
        }

        private void LateUpdate()
        {
            // Turns the card only while it is visible, so hidden cards cost nothing.
            if (speechCanvasObj != null && canvasGroup != null && canvasGroup.alpha > 0.01f)
            {
                // The camera is fetched again when missing, such as when no main camera existed at
                // Start.
                if (mainCamera == null)
                {
                    mainCamera = Camera.main;
                }

                // Copying the camera's rotation makes the card face the same way as the camera, so
                // its text reads unmirrored.
                if (mainCamera != null)
                {
                    // Billboard perfectly to camera
                    speechCanvasObj.transform.rotation = mainCamera.transform.rotation;
                }
            }
        }

        private IEnumerator PlaySpeechBubbleRoutine()
        {
            // Without a built canvas there is nothing to animate.
            if (canvasGroup == null) yield break;

            // Prepare entry state
            canvasGroup.alpha = 0f;
            // Resetting to the base position first means a restart mid-animation does not stack
            // the rise.
            Vector3 basePos = new Vector3(0f, headOffset, 0f);
            speechCanvasObj.transform.localPosition = basePos;

            // ---- Fade In & Rise (0.2s) ----
            float fadeInTime = 0.2f;
            float elapsed = 0f;

            // At about 60 frames per second the 0.2 s fade-in takes around 12 frames; Lerp clamps
            // alpha to 1 if the last frame overshoots.
            while (elapsed < fadeInTime)
            {
                elapsed += Time.deltaTime;
                float progress = elapsed / fadeInTime;

                canvasGroup.alpha = Mathf.Lerp(0f, 1f, progress);

                // Float upward smoothly while appearing
                float riseOffset = progress * 0.15f;
                // Rises by up to 0.15 local units over the fade-in and then stays at that height
                // during the hold and fade-out.
                speechCanvasObj.transform.localPosition = basePos + new Vector3(0f, riseOffset, 0f);

                yield return null;
            }

            // Ensures full opacity for the hold whatever the last frame's step was.
            canvasGroup.alpha = 1f;

            // ---- Hold ----
            yield return new WaitForSeconds(displayDuration);

            // ---- Fade Out Smoothly (0.5s) ----
            float fadeOutTime = 0.5f;
            // The timer is reused; the card keeps its raised position while it fades.
            elapsed = 0f;

            while (elapsed < fadeOutTime)
            {
                elapsed += Time.deltaTime;
                float progress = elapsed / fadeOutTime;

                canvasGroup.alpha = Mathf.Lerp(1f, 0f, progress);

                yield return null;
            }

            // Exactly 0 stops LateUpdate from billboarding the hidden card.
            canvasGroup.alpha = 0f;
        }
    }
}
