using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace Shock.AI
{
    /// <summary>
    /// Controls citizen wandering behavior. Can use NavMeshAgent when baked, or basic simple movement if NavMesh is absent.
    /// </summary>
    public class CitizenWanderAI : MonoBehaviour
    {
        [Header("Wander Settings")]
        [SerializeField] private float wanderRadius = 30f;
        [SerializeField] private float minWaitTime = 2f;
        [SerializeField] private float maxWaitTime = 7f;
        [SerializeField] private float moveSpeed = 2.5f;
        [SerializeField] private float rotateSpeed = 8f;

        [Header("Ground Placement")]
        [SerializeField] private LayerMask groundMask = ~0;
        
        [Header("Animation")]
        [SerializeField] private Animator animator;
        private static readonly int IsMovingHash = Animator.StringToHash("IsMoving");

        private NavMeshAgent navAgent;
        private CapsuleCollider capsuleCollider;
        private Vector3 targetPosition;
        private bool isMoving = false;
        private Vector3 spawnOrigin;
        /// <summary>
        /// Time.time at which the latest stun ends.
        /// </summary>
        private float stunEndTime;

        private void Awake()
        {
            navAgent = GetComponent<NavMeshAgent>();
            capsuleCollider = GetComponent<CapsuleCollider>();
            
            if (animator == null)
            {
                // GetComponentInChildren looks on the object itself first; a ?? fallback would stop at
                // the fake null the editor returns and miss an animator on a child model.
                animator = GetComponentInChildren<Animator>();
            }
            
            // The speed is chosen again here from the range the spawner uses, and Start applies
            // this value to the agent, replacing the spawner's own pick.
            moveSpeed = Random.Range(1.8f, 3.2f);
            // Wander points are measured from the position at Awake, so each citizen roams within
            // wanderRadius of where it spawned.
            spawnOrigin = transform.position;
        }

        private void Start()
        {
            if (navAgent != null && navAgent.isOnNavMesh)
            {
                navAgent.speed = moveSpeed;
            }
            
            StartCoroutine(WanderRoutine());
        }

        private IEnumerator WanderRoutine()
        {
            while (true)
            {
                // 1. Wait/Idle
                isMoving = false;
                UpdateAnimator(false);
                
                float waitTime = Random.Range(minWaitTime, maxWaitTime);
                yield return new WaitForSeconds(waitTime);

                // 2. Generate valid random destination
                targetPosition = GetRandomWanderPoint();

                // 3. Move toward target
                isMoving = true;
                UpdateAnimator(true);

                if (navAgent != null && navAgent.isOnNavMesh)
                {
                    // Use NavMeshAgent navigation
                    navAgent.SetDestination(targetPosition);
                    
                    // pathPending is checked first because remainingDistance is not yet valid
                    // while the path is still being computed.
                    while (navAgent.pathPending || navAgent.remainingDistance > navAgent.stoppingDistance)
                    {
                        // Leaving the NavMesh ends this walk, so the loop never waits on an agent
                        // that cannot arrive.
                        if (!navAgent.isOnNavMesh) break;
                        // The walk animation follows actual velocity, so a stunned or blocked
                        // agent shows idle.
                        UpdateAnimator(navAgent.velocity.sqrMagnitude > 0.1f);
                        yield return null;
                    }
                }
                else
                {
                    // Fallback simple movement if no NavMesh exists
                    float timeout = 12f;
                    float elapsed = 0f;
                    
                    while (elapsed < timeout)
                    {
                        // A stunned citizen stands idle, and walks on once the stun is over.
                        bool stunned = Time.time < stunEndTime;
                        UpdateAnimator(!stunned);
                        if (stunned)
                        {
                            yield return null;
                            continue;
                        }

                        Vector3 dir = (targetPosition - transform.position);
                        dir.y = 0;
                        float distance = dir.magnitude;

                        // The 0.8 arrival radius keeps the rotation from jittering when the
                        // citizen is almost on top of the target.
                        if (distance <= 0.8f) break;

                        Vector3 normalizedDir = dir.normalized;
                        
                        // Smooth rotate towards walking direction
                        Quaternion targetRot = Quaternion.LookRotation(normalizedDir, Vector3.up);
                        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, rotateSpeed * Time.deltaTime);
                        
                        // Move forward
                        transform.position += normalizedDir * moveSpeed * Time.deltaTime;
                        
                        elapsed += Time.deltaTime;
                        yield return null;
                    }
                }
            }
        }

        private Vector3 GetRandomWanderPoint()
        {
            for (int attempt = 0; attempt < 15; attempt++)
            {
                Vector2 randomPoint = Random.insideUnitCircle * wanderRadius;
                Vector3 randomTarget = spawnOrigin + new Vector3(randomPoint.x, 0f, randomPoint.y);

                // Try NavMesh first
                NavMeshHit navHit;
                // The NavMesh is sampled only when an agent exists; without one, the raycast
                // fallback alone picks points.
                if (navAgent != null && NavMesh.SamplePosition(randomTarget, out navHit, 5.0f, NavMesh.AllAreas))
                {
                    // Keep on the same floor (within a vertical band around the spawn height)
                    if (navHit.position.y <= spawnOrigin.y + 1.5f && navHit.position.y >= spawnOrigin.y - 3.0f)
                    {
                        return navHit.position;
                    }
                }

                // Fallback: Raycast down to hit ground colliders
                RaycastHit rayHit;
                if (Physics.Raycast(randomTarget + Vector3.up * 30f, Vector3.down, out rayHit, 60f, groundMask))
                {
                    if (rayHit.point.y <= spawnOrigin.y + 1.5f && rayHit.normal.y >= 0.7f)
                    {
                        return rayHit.point;
                    }
                }
            }

            return spawnOrigin; // Fallback to origin if no floor is found
        }

        private void UpdateAnimator(bool moving)
        {
            if (animator != null)
            {
                animator.SetBool(IsMovingHash, moving);
            }
        }

        /// <summary>
        /// Public method called when hit by lightning.
        /// Stops movement for the given duration.
        /// </summary>
        public void GetShocked(float duration)
        {
            if (!gameObject.activeInHierarchy) return;
            // Each call starts its own stun; only the one that ends last resumes the agent.
            StartCoroutine(ShockStunRoutine(duration));
        }

        private IEnumerator ShockStunRoutine(float duration)
        {
            float endTime = Time.time + duration;
            stunEndTime = Mathf.Max(stunEndTime, endTime);

            // 1. Stop all translation movement (NavMeshAgent)
            if (navAgent != null && navAgent.isActiveAndEnabled && navAgent.isOnNavMesh)
            {
                // isStopped works only on an active agent that is on the NavMesh, so the same
                // checks guard setting and clearing it.
                navAgent.isStopped = true;
            }

            // 2. Switch to idle pose
            UpdateAnimator(false);

            yield return new WaitForSeconds(duration);

            // 3. Resume normal walk behavior, unless a later stun is still running
            if (endTime >= stunEndTime && navAgent != null && navAgent.isActiveAndEnabled && navAgent.isOnNavMesh)
            {
                // The wander loop keeps its destination throughout, so clearing isStopped resumes
                // the same walk.
                navAgent.isStopped = false;
            }
        }
    }
}
