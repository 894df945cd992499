using TMPro;
using UnityEngine;

namespace Shock.UI
{
    /// <summary>
    /// World-space interaction prompt (e.g. "[ E ] Колямбус") shown above an NPC or object while
    /// the player is in range. Placed on the object or one of its children; its own GameObject
    /// stays active so callers can find it with GetComponentInChildren, and only the card it
    /// builds on the first Show is shown and hidden.
    /// </summary>
    public class InteractionPromptUI : MonoBehaviour
    {
        /// <summary>
        /// Local height of the prompt above this object's pivot.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private float heightOffset = 2.2f;
        [SerializeField] private float cardScale = 0.0075f; // World UI scale factor

        private Camera mainCamera;
        private GameObject promptCanvasObj;
        private TextMeshProUGUI promptTextTMP;

        public void Show(string text)
        {
            // Built on the first Show only, so objects the player never approaches create no UI.
            EnsureCanvasCreated();
            promptTextTMP.text = text;
            promptCanvasObj.SetActive(true);
        }

        public void Hide()
        {
            // Before the first Show there is no card, and nothing to hide.
            if (promptCanvasObj != null)
            {
                promptCanvasObj.SetActive(false);
            }
        }

        private void EnsureCanvasCreated()
        {
            if (promptCanvasObj != null) return;

            // Parented with worldPositionStays false, so the offset and scale are relative to this
            // object.
            promptCanvasObj = new GameObject("InteractionPromptCanvas");
            promptCanvasObj.transform.SetParent(transform, false);
            promptCanvasObj.transform.localPosition = new Vector3(0f, heightOffset, 0f);
            promptCanvasObj.transform.localScale = Vector3.one * cardScale;

            Canvas canvas = promptCanvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.sortingOrder = 100;

            GameObject textObj = new GameObject("PromptText");
            textObj.transform.SetParent(promptCanvasObj.transform, false);
            promptTextTMP = textObj.AddComponent<TextMeshProUGUI>();
            promptTextTMP.fontSize = 18f;
            promptTextTMP.fontStyle = FontStyles.Bold;
            promptTextTMP.alignment = TextAlignmentOptions.Center;
            promptTextTMP.enableWordWrapping = false;
        }

        private void LateUpdate()
        {
            // Only a visible prompt is turned to the camera.
            if (promptCanvasObj == null || !promptCanvasObj.activeSelf) return;

            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }
            if (mainCamera != null)
            {
                promptCanvasObj.transform.rotation = mainCamera.transform.rotation;
            }
        }
    }
}
