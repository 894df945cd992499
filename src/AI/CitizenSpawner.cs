/*
 * Clones the spawner's own child models into wandering citizens placed around a centre point.
 * Awake builds the shared template list, deleting old clones and hiding the templates. Start
 * spawns only if that list is non-empty. Each clone is placed by GetValidSpawnPosition and gets a
 * collider, NavMeshAgent, Animator, wander AI, lightning target and speech UI, in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Shock.Abilities;
using Shock.UI;

namespace Shock.AI
{
    /// <summary>
    /// Spawns wandering citizens at runtime, using the existing child character models as templates.
    /// </summary>
    public class CitizenSpawner : MonoBehaviour
    {
        [Header("Spawn Settings")]
        [SerializeField] private int totalCitizens = 25;
        [SerializeField] private float spawnRadius = 35f;
        [SerializeField] private LayerMask groundMask = ~0;

        [Header("Animation")]
        [SerializeField] private RuntimeAnimatorController animatorController;

        private readonly List<GameObject> templateModels = new List<GameObject>();

        private void Awake()
        {
            CollectTemplates();
        }

        private void Start()
        {
            if (templateModels.Count == 0)
            {
                Debug.LogWarning("[CitizenSpawner] No template child models found in 'Citizens'!");
                return;
            }

            SpawnCitizens();
        }

        /// <summary>
        /// Runs in Awake, so the template list is filled before Start reads it. A child whose name
        /// starts with "Citizen_" or that has a CitizenWanderAI counts as a leftover clone and is
        /// destroyed, not used as a template; runtime clones carry CitizenWanderAI, so they match
        /// the second test.
        /// </summary>
        private void CollectTemplates()
        {
            templateModels.Clear();
            
            // Backwards loop to clean up any leftover citizen clones
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Transform child = transform.GetChild(i);
                if (child.name.StartsWith("Citizen_") || child.GetComponent<CitizenWanderAI>() != null)
                {
                    Destroy(child.gameObject);
                    continue;
                }

                templateModels.Add(child.gameObject);
                child.gameObject.SetActive(false); // Hide templates
            }

            // Children are added last to first, so reversing restores sibling order: children A,
            // B, C are added as C, B, A and end as A, B, C.
            templateModels.Reverse(); // Restore sibling order
        }

        private void SpawnCitizens()
        {
            // A squared magnitude below 0.01 means the spawner sits within 0.1 units of the world
            // origin.
            Vector3 centerPos = transform.position;
            
            // If CitizenSpawner is at default origin (0,0,0), use player's position as center
            if (centerPos.sqrMagnitude < 0.01f)
            {
                GameObject player = GameObject.FindWithTag("Player") ?? GameObject.Find("Player");
                if (player != null)
                {
                    centerPos = player.transform.position;
                }
            }

            // Fallback to find PlayerAnimator controller if none assigned
            if (animatorController == null)
            {
                animatorController = Resources.Load<RuntimeAnimatorController>("PlayerAnimator") ?? 
                                     Resources.Load<RuntimeAnimatorController>("Animations/PlayerAnimator");
            }

            int spawnedCount = 0;

            // Templates are used in turn by i modulo the template count: 25 citizens over 3
            // templates give 9, 8 and 8 copies.
            for (int i = 0; i < totalCitizens; i++)
            {
                // 1. Pick template model sequentially
                GameObject template = templateModels[i % templateModels.Count];

                // 2. Sample random valid position on NavMesh
                Vector3 spawnPos = GetValidSpawnPosition(centerPos);

                // 3. Instantiate runtime citizen child
                GameObject citizen = Instantiate(template, spawnPos, Quaternion.Euler(0, Random.Range(0f, 360f), 0), transform);
                citizen.transform.localScale = template.transform.localScale;
                citizen.name = $"RuntimeCitizen_{i + 1}";
                // Templates are inactive, so clones are too until now. Components added after this
                // point run Awake at once, so the collider and agent must exist before
                // CitizenWanderAI is added, because its Awake looks them up.
                citizen.SetActive(true);

                // Add Collider so raycasts hit them
                if (citizen.GetComponent<CapsuleCollider>() == null)
                {
                    // Adding a capsule first also stops LightningTarget's Awake from adding a
                    // BoxCollider, since that Awake adds one only when the object has no collider.
                    CapsuleCollider col = citizen.AddComponent<CapsuleCollider>();
                    col.radius = 0.4f;
                    col.height = 1.8f;
                    col.center = new Vector3(0, 0.9f, 0);
                }

                // 4. Add/Configure NavMeshAgent
                NavMeshAgent agent = citizen.GetComponent<NavMeshAgent>();
                if (agent == null)
                {
                    agent = citizen.AddComponent<NavMeshAgent>();
                }
                // CitizenWanderAI draws its own speed in the same range and writes it to the agent
                // in Start when the agent is on the NavMesh.
                agent.speed = Random.Range(1.8f, 3.2f);
                agent.stoppingDistance = 0.5f;
                agent.radius = 0.4f;
                agent.height = 1.8f;

                // 5. Add/Configure Animator
                // GetComponentInChildren looks on the object itself first; a ?? fallback would stop at
                // the fake null the editor returns and miss an animator on a child model.
                Animator anim = citizen.GetComponentInChildren<Animator>();
                if (anim == null)
                {
                    anim = citizen.AddComponent<Animator>();
                }
                // A controller already on the model is kept and only a missing one is filled in.
                if (anim.runtimeAnimatorController == null && animatorController != null)
                {
                    anim.runtimeAnimatorController = animatorController;
                }
                anim.applyRootMotion = false;

                // 6. Add CitizenWanderAI script
                if (citizen.GetComponent<CitizenWanderAI>() == null)
                {
                    citizen.AddComponent<CitizenWanderAI>();
                }

                // 7. Add LightningTarget & Speech UI
                LightningTarget target = citizen.GetComponent<LightningTarget>();
                if (target == null)
                {
                    target = citizen.AddComponent<LightningTarget>();
                }
                target.EnableShockSpeech = true; // Show popups!

                if (citizen.GetComponent<NPCShockSpeechUI>() == null)
                {
                    citizen.AddComponent<NPCShockSpeechUI>();
                }

                spawnedCount++;
            }

            Debug.Log($"[CitizenSpawner] Dynamically spawned {spawnedCount} citizens at runtime.");
        }

        /// <summary>
        /// Up to 25 random points in a disc of spawnRadius are tried. A NavMesh hit within 6 units
        /// counts only from 3 below to 1.5 above the centre height: with centre y 0, y 2 fails and
        /// y -2 passes. Otherwise a 60-unit ray cast from 30 above must hit ground no higher than
        /// +1.5 with normal.y at least 0.7. If every try fails, the centre is returned, so several
        /// citizens can share it.
        /// </summary>
        private Vector3 GetValidSpawnPosition(Vector3 centerPos)
        {
            for (int attempt = 0; attempt < 25; attempt++)
            {
                Vector2 randomPoint = Random.insideUnitCircle * spawnRadius;
                Vector3 randomTarget = centerPos + new Vector3(randomPoint.x, 0f, randomPoint.y);

                NavMeshHit hit;
                if (NavMesh.SamplePosition(randomTarget, out hit, 6.0f, NavMesh.AllAreas))
                {
                    if (hit.position.y <= centerPos.y + 1.5f && hit.position.y >= centerPos.y - 3.0f)
                    {
                        return hit.position;
                    }
                }

                RaycastHit rayHit;
                if (Physics.Raycast(randomTarget + Vector3.up * 30f, Vector3.down, out rayHit, 60f, groundMask))
                {
                    if (rayHit.point.y <= centerPos.y + 1.5f && rayHit.normal.y >= 0.7f)
                    {
                        return rayHit.point;
                    }
                }
            }

            return centerPos;
        }
    }
}
