using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Shock.UI
{
    /// <summary>
    /// Resident IMGUI intro sequence controller. 
    /// Seamlessly shows a full-screen opaque black frame with typewriter narrative before gameplay begins.
    /// Drawn with IMGUI, so it does not depend on UI Toolkit/Canvas layout.
    /// </summary>
    public class IntroSequenceUI : MonoBehaviour
    {
        /// <summary>
        /// Set by AutoInitialize or the first Awake; any later copy destroys itself in Awake.
        /// </summary>
        private static IntroSequenceUI instance;

        [Header("Intro Story Lines")]
        [TextArea(3, 6)]
        [SerializeField] private string[] storyParagraphs =
        {
            "Петя с детства зачитывался комиксами о супергероях. Он тренировался каждый день и верил, что однажды обретет суперсилу.",
            "И этот день настал. Внезапный случай подарил ему способность метать молнии.",
            "Теперь не терпится опробовать эти силы на практике. Пора найти подходящую цель!"
        };

        [Header("Timings")]
        [SerializeField] private float typewriterCharDelay = 0.04f;
        /// <summary>
        /// Seconds the finished paragraph stays on screen before the sequence moves on without
        /// input.
        /// </summary>
        [SerializeField] private float autoAdvanceDelay = 3.5f;
        /// <summary>
        /// Length of the final alpha fade from 1 to 0 after the last paragraph.
        /// </summary>
        [SerializeField] private float fadeDuration = 0.8f;

        [Header("Settings")]
        [SerializeField] private bool autoStartOnLoad = true;

        // Public state events
        public static event Action OnIntroStarted;
        public static event Action OnIntroEnded;

        /// <summary>
        /// Static so other systems can check it without a reference; true from the start of
        /// PlaySequenceRoutine until the fade has fully ended.
        /// </summary>
        public static bool IsIntroActive { get; private set; }

        // IMGUI visual properties
        private float currentAlpha = 1f;
        /// <summary>
        /// OnGUI draws this every frame, so the typewriter only grows this string and never redraws
        /// it itself.
        /// </summary>
        private string displayedText = "";
        private string currentPromptText = "";

        // Internal logic flags
        private bool isTyping;
        /// <summary>
        /// Set by Update while typing; the typing loop reads it before each character and jumps to
        /// the full paragraph.
        /// </summary>
        private bool skipCurrentParagraph;

        // Cached styles
        private GUIStyle storyStyle;
        private GUIStyle shadowStyle;
        private GUIStyle promptStyle;
        private Texture2D blackTexture;

        // Active coroutine reference
        private Coroutine introCoroutine;

        /// <summary>
        /// Automatic scene injector. Instantiates or retrieves the resident intro overlay instance dynamically at game start.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void AutoInitialize()
        {
            // Awake of a placed instance may already have set this, so an existing instance wins
            // and nothing is created.
            if (instance != null) return;

            // Instantly check if one exists in the scene
            IntroSequenceUI localUI = FindFirstObjectByType<IntroSequenceUI>();
            if (localUI == null)
            {
                // The object is created only when the scene has none, so an instance placed in the
                // scene keeps its serialized paragraphs and timings.
                GameObject go = new GameObject("[IntroSequenceUI]");
                localUI = go.AddComponent<IntroSequenceUI>();
                // Only the generated object persists across scene loads; a scene-placed instance
                // stays tied to its scene.
                DontDestroyOnLoad(go);
            }
            instance = localUI;
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else if (instance != this)
            {
                // Only one overlay may exist; a second copy would draw a second black frame and
                // run its own intro.
                Destroy(gameObject);
                return;
            }

            // The backdrop texture is needed before the first OnGUI call, which can come before
            // Start.
            CreateBlackTexture();
        }

        private void Start()
        {
            if (autoStartOnLoad)
            {
                StartIntro();
            }
        }

        private void Update()
        {
            // Input is ignored once the intro ends, so gameplay presses of Space, E or Escape do
            // nothing here.
            if (!IsIntroActive) return;

            if (IsSkipOrContinuePressed())
            {
                // While the prompt is showing, isTyping is false and this press is left for the
                // wait loop in the coroutine.
                if (isTyping)
                {
                    // Skip typing and display the whole paragraph
                    skipCurrentParagraph = true;
                }
                // If waiting on the prompt, we don't handle the keypress here; 
                // the coroutine wait loop polls the input itself.
            }
        }

        private bool IsSkipOrContinuePressed()
        {
            // Keyboard check (New Input System)
            Keyboard kb = Keyboard.current;
            if (kb != null)
            {
                // Escape is treated like Space, Enter and E, so it skips typing or advances rather
                // than ending the whole intro.
                if (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || kb.eKey.wasPressedThisFrame || kb.escapeKey.wasPressedThisFrame)
                {
                    return true;
                }
            }

            // Mouse click check
            Mouse mouse = Mouse.current;
            // Mouse.current is null when no mouse is connected, so the check falls through to
            // false.
            if (mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                return true;
            }

            return false;
        }

        public void StartIntro()
        {
            if (introCoroutine != null)
            {
                // Restarting stops the running sequence first, so two coroutines never append to
                // displayedText at once.
                StopCoroutine(introCoroutine);
            }
            introCoroutine = StartCoroutine(PlaySequenceRoutine());
        }

        private IEnumerator PlaySequenceRoutine()
        {
            // Set before OnIntroStarted fires, so listeners already see the intro as active.
            IsIntroActive = true;
            currentAlpha = 1f;
            OnIntroStarted?.Invoke();

            // An empty paragraph array skips straight to the fade, and OnIntroEnded still fires.
            for (int i = 0; i < storyParagraphs.Length; i++)
            {
                string fullParagraph = storyParagraphs[i];
                bool isLast = (i == storyParagraphs.Length - 1);

                displayedText = "";
                currentPromptText = "";
                // Each paragraph starts from a blank line with the skip flag cleared, so a skip
                // press on one paragraph does not carry into the next.
                isTyping = true;
                skipCurrentParagraph = false;

                // 1. Typewriter effect
                for (int charIdx = 0; charIdx < fullParagraph.Length; charIdx++)
                {
                    // Checked before each character, so a skip takes effect within one typewriter
                    // delay of the press.
                    if (skipCurrentParagraph)
                    {
                        displayedText = fullParagraph;
                        break;
                    }

                    // One character per wait: at 0.04 s a 120-character paragraph takes about 4.8
                    // s to type.
                    displayedText += fullParagraph[charIdx];
                    yield return new WaitForSeconds(typewriterCharDelay);
                }

                isTyping = false;
                currentPromptText = isLast ? "[ Пробел ] Начать игру" : "[ Пробел ] Далее";

                // A skip press read by Update in this same frame would also pass the wait loop's
                // check below and advance at once, so the wait starts on the next frame.
                if (skipCurrentParagraph) yield return null;

                // 2. Wait for auto-advance timer OR user input
                float timer = 0f;
                bool advancedByInput = false;

                // Time.deltaTime is added each frame, so with the default 3.5 s the prompt holds
                // for at least that long unless a key is pressed.
                while (timer < autoAdvanceDelay)
                {
                    // Check for any key/mouse button press
                    if (IsSkipOrContinuePressed())
                    {
                        advancedByInput = true;
                        break;
                    }

                    timer += Time.deltaTime;
                    yield return null;
                }

                // wasPressedThisFrame stays true for the rest of this frame, so without this yield
                // the same press could also reach the next paragraph's skip check.
                if (advancedByInput)
                {
                    // Wait one frame to prevent double-processing keypress
                    yield return null;
                }

                // Transition to next paragraph
                if (!isLast)
                {
                    // The prompt is cleared during the 0.2 s gap, so it never shows with an empty
                    // paragraph.
                    currentPromptText = ""; // Clear prompt line during transition
                    yield return new WaitForSeconds(0.2f);
                }
            }

            // 3. Final fade out
            currentPromptText = "";
            float fadeTimer = 0f;
            // A fadeDuration of 0 or less skips this loop and the overlay disappears at once.
            while (fadeTimer < fadeDuration)
            {
                fadeTimer += Time.deltaTime;
                currentAlpha = Mathf.Lerp(1f, 0f, fadeTimer / fadeDuration);
                yield return null;
            }

            // Setting alpha to exactly 0 makes OnGUI stop drawing; the lerp alone can stop just
            // above 0.
            currentAlpha = 0f;
            IsIntroActive = false;
            OnIntroEnded?.Invoke();
            // Cleared last, so StartIntro can later run the sequence again without stopping a
            // finished coroutine.
            introCoroutine = null;
        }

        private void OnGUI()
        {
            // Once faded out, OnGUI returns here and creates no styles and draws nothing.
            if (currentAlpha <= 0.001f) return;

            InitStylesIfNeeded();

            Color originalGuiColor = GUI.color;

            // 1. Draw opaque dark backdrop covering the entire screen
            GUI.color = new Color(0f, 0f, 0f, currentAlpha);
            // The 1x1 black texture is stretched to the full screen and tinted by GUI.color to
            // apply the fade alpha.
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackTexture);

            // 2. Draw centered story text & prompt texts
            GUI.color = new Color(1f, 1f, 1f, currentAlpha);

            float areaWidth = Screen.width * 0.8f;
            float areaHeight = Screen.height * 0.5f;
            float areaX = (Screen.width - areaWidth) * 0.5f;
            // The factor 0.45 instead of 0.5 places the text block a little above center; at 1080
            // px high, areaY = 540 * 0.45 = 243.
            float areaY = (Screen.height - areaHeight) * 0.45f;

            Rect textRect = new Rect(areaX, areaY, areaWidth, areaHeight);

            // Draw shadow
            GUI.color = new Color(0f, 0f, 0f, currentAlpha * 0.7f);
            // The shadow is the same label offset by 2 px and drawn first, so the main text covers
            // it.
            GUI.Label(new Rect(textRect.x + 2, textRect.y + 2, textRect.width, textRect.height), displayedText, shadowStyle);

            // Draw main text
            GUI.color = new Color(1f, 1f, 1f, currentAlpha);
            GUI.Label(textRect, displayedText, storyStyle);

            // Draw prompt text at the bottom of the screen
            if (!string.IsNullOrEmpty(currentPromptText))
            {
                float promptHeight = Screen.height * 0.1f;
                float promptY = Screen.height * 0.85f;
                Rect promptRect = new Rect(areaX, promptY, areaWidth, promptHeight);

                GUI.color = new Color(1f, 1f, 1f, currentAlpha * 0.65f);
                GUI.Label(promptRect, currentPromptText, promptStyle);
            }

            // GUI.color is shared IMGUI state and is restored so other OnGUI code is not tinted.
            GUI.color = originalGuiColor;
        }

        private void InitStylesIfNeeded()
        {
            // Styles are built once from the screen height at first draw and are not resized if
            // the resolution changes later.
            if (storyStyle == null)
            {
                // At 1080 px high this gives round(45.36) = 45 pt; small screens are held at a
                // minimum of 18.
                int storyFontSize = Mathf.RoundToInt(Screen.height * 0.042f);
                storyFontSize = Mathf.Max(18, storyFontSize);

                storyStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = storyFontSize,
                    alignment = TextAnchor.MiddleCenter,
                    wordWrap = true,
                    fontStyle = FontStyle.Bold
                };

                // The shadow copies the story style so both labels wrap at the same points and
                // stay aligned.
                shadowStyle = new GUIStyle(storyStyle);

                int promptFontSize = Mathf.RoundToInt(Screen.height * 0.026f);
                promptFontSize = Mathf.Max(14, promptFontSize);

                promptStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = promptFontSize,
                    alignment = TextAnchor.MiddleCenter,
                    wordWrap = false,
                    fontStyle = FontStyle.Normal
                };
            }
        }

        private void CreateBlackTexture()
        {
            if (blackTexture == null)
            {
                blackTexture = new Texture2D(1, 1);
                blackTexture.SetPixel(0, 0, Color.black);
                blackTexture.Apply();
            }
        }

        private void OnDestroy()
        {
            // Textures made at runtime are not freed with the component, so the texture is
            // destroyed here.
            if (blackTexture != null)
            {
                Destroy(blackTexture);
            }
        }
    }
}
