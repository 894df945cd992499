using UnityEngine;

namespace Shock.Abilities
{
    /// <summary>
    /// Target object that responds to lightning strikes.
    /// Place this on objects that should react to being struck by lightning.
    /// </summary>
    public class LightningTarget : MonoBehaviour
    {
        [Header("Target Settings")]
        [SerializeField] private Transform targetPoint;
        
        [Header("Visual Feedback")]
        [SerializeField] private Renderer mainRenderer;
        
        private Color originalColor;
        private Material targetMaterial;
        private bool isShocked = false;
        private bool hasBeenHit = false;

        [Header("Speech Reaction")]
        [SerializeField] private bool enableShockSpeech = false;
        
        /// <summary>
        /// Static event fired specifically when a target is hit
        /// </summary>
        public static event System.Action<LightningTarget> OnTargetHit;
        
        /// <summary>
        /// Position where lightning should strike
        /// </summary>
        public Vector3 HitPosition => targetPoint != null ? targetPoint.position : transform.position + Vector3.up * 1f;

        private void Awake()
        {
            // Auto-find components if not assigned
            if (mainRenderer == null)
                mainRenderer = GetComponentInChildren<Renderer>();

            if (mainRenderer != null)
            {
                // Reading .material gives this object its own material instance, so the flash
                // colour does not spread to other objects sharing the same asset.
                targetMaterial = mainRenderer.material;
                if (targetMaterial != null && targetMaterial.HasProperty("_Color"))
                {
                    // Without a "_Color" property originalColor stays at its default, but the
                    // flash and the restore are skipped under the same check, so it is never
                    // applied.
                    originalColor = targetMaterial.color;
                }
            }
            
            // Ensure there's a collider
            if (GetComponent<Collider>() == null)
            {
                // Raycasts need a collider to hit this object, so a BoxCollider is added when none
                // is present.
                gameObject.AddComponent<BoxCollider>();
            }
        }

        /// <summary>
        /// Enable or disable speech bubble reaction when struck by lightning.
        /// </summary>
        public bool EnableShockSpeech 
        { 
            get { return enableShockSpeech; } 
            set { enableShockSpeech = value; } 
        }

        /// <summary>
        /// Called when hit by lightning - triggers immediate visual feedback
        /// </summary>
        public void OnStruckByLightning(Vector3 fromPosition)
        {
            // Coroutines cannot start on an inactive object, so hits on hidden targets are dropped
            // before any state changes.
            if (!gameObject.activeInHierarchy) return;
            
            // Only count as first hit if this is the first time
            if (!hasBeenHit)
            {
                // OnTargetHit fires once per target for its lifetime; later strikes still flash
                // and stun but do not raise it again.
                hasBeenHit = true;
                OnTargetHit?.Invoke(this);
            }

            // If it is a Citizen, freeze it
            Shock.AI.CitizenWanderAI citizenAI = GetComponent<Shock.AI.CitizenWanderAI>();
            if (citizenAI != null)
            {
                // The stun lasts 0.8 s longer than the flash; with the default 0.3 s the citizen
                // stays stopped for 1.1 s.
                citizenAI.GetShocked(shockDuration + 0.8f);
            }

            // If enabled (or if it's a citizen or quest NPC), trigger speech bubble
            if (enableShockSpeech || citizenAI != null || GetComponent<Shock.Dialogue.QuestNPCDialogue>() != null)
            {
                Shock.UI.NPCShockSpeechUI speechUI = GetComponent<Shock.UI.NPCShockSpeechUI>();
                if (speechUI == null)
                {
                    // The speech component is added on the first strike when absent, so later
                    // strikes reuse it.
                    speechUI = gameObject.AddComponent<Shock.UI.NPCShockSpeechUI>();
                }
                speechUI.TriggerShockSpeech();
            }
            
            // Start the transition coroutine
            StartCoroutine(PlayShockEffect());
        }

        private void OnDisable()
        {
            // Deactivation stops a running flash before it restores, so it is undone here;
            // otherwise isShocked would skip every later flash.
            if (!isShocked) return;
            transform.localScale /= 1.05f;
            if (targetMaterial != null && targetMaterial.HasProperty("_Color"))
            {
                targetMaterial.color = originalColor;
            }
            isShocked = false;
        }

        private void OnDestroy()
        {
            // The material instance made in Awake is this target's own and is not freed with it.
            if (targetMaterial != null) Destroy(targetMaterial);
        }

        [SerializeField] private float shockDuration = 0.3f;
        [SerializeField] private Color shockColor = new Color(0.4f, 0.8f, 1f, 1f);

        private System.Collections.IEnumerator PlayShockEffect()
        {
            // A strike during a running flash gives no second flash, so the scale is never
            // captured in its enlarged state and made permanent.
            if (isShocked) yield break;

            isShocked = true;

            // Flash light blue
            if (targetMaterial != null && targetMaterial.HasProperty("_Color"))
            {
                targetMaterial.color = shockColor;
            }

            Vector3 origScale = transform.localScale;
            // A 5% enlargement; a 2 unit scale becomes 2.1 for shockDuration seconds.
            transform.localScale = origScale * 1.05f;

            yield return new WaitForSeconds(shockDuration);

            transform.localScale = origScale;

            // Restore original color
            if (targetMaterial != null && targetMaterial.HasProperty("_Color"))
            {
                targetMaterial.color = originalColor;
            }

            isShocked = false;
        }
    }
}
