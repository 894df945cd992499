/*
 * Casts the lightning ability on a left mouse click. Update lets a click through only when three
 * things hold: no dialogue is showing, the ability is unlocked (or there is no quest manager), and
 * the cooldown has elapsed. TryCastChainLightning then projects the cursor onto a horizontal plane
 * near the character's feet, spawns a new LightningProjectile and starts the cooldown. The
 * projectile flies, strikes and chains on its own, and it gets only the start point, aim point,
 * material and sound from here. The class also holds helpers that walk a chain of LightningTarget
 * components by horizontal distance and draw jittered LineRenderer bolts that fade out in a
 * coroutine.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using Shock.UI;
using Shock.Dialogue;
using Shock.Quests;

namespace Shock.Abilities
{
    /// <summary>
    /// Lightning ability of the character.
    /// Fires a lightning orb projectile towards the mouse aim point.
    /// </summary>
    public class ChainLightning : MonoBehaviour
    {
        [Header("Lightning Parameters")]
        [SerializeField] private float maxDistance = 10f;
        [SerializeField] private float directHitRadius = 0.7f;
        [SerializeField] private float chainRadius = 2.5f;
        [SerializeField] private int maxChainTargets = 4;
        /// <summary>
        /// Seconds between casts, measured as Time.time minus lastAttackTime. With 0.35, a cast at
        /// 1.00 followed by a click at 1.30 is ignored, because 0.30 &lt; 0.35.
        /// </summary>
        [SerializeField] private float attackCooldown = 0.35f;
        [SerializeField] private LayerMask targetMask = ~0;

        [Header("Visual Styling")]
        [SerializeField] private Material lightningMaterial;
        [SerializeField] private Color mainColor = new Color(0.35f, 0.82f, 1f, 1f);
        [SerializeField] private float boltWidth = 0.18f;
        /// <summary>
        /// Point count of each bolt. The first and last points are the bolt's ends, so the value
        /// must be at least 2 for the end index to be valid.
        /// </summary>
        [SerializeField] private int segmentsPerBolt = 10;
        /// <summary>
        /// Largest sideways offset, in world units, given to each inner bolt point.
        /// </summary>
        [SerializeField] private float jitterAmount = 0.22f;
        [SerializeField] private float boltDuration = 0.18f;

        [Header("Sound & FX")]
        [SerializeField] private AudioClip lightningSound;
        /// <summary>
        /// Origin of the cast. When unset, a point 1.2 units above the character's pivot is used.
        /// </summary>
        [SerializeField] private Transform shootPoint;

        /// <summary>
        /// Starts at 0, so the first click is accepted only once Time.time has reached
        /// attackCooldown.
        /// </summary>
        private float lastAttackTime;
        private Camera mainCamera;

        private void Awake()
        {
            if (targetMask == 0) targetMask = ~0; // An empty mask means all layers
        }

        private void Start()
        {
            // Cached here. TryCastChainLightning looks it up again if it is still null.
            mainCamera = Camera.main;
            if (lightningMaterial == null)
            {
                // If the first built-in shader is not found, the second is tried.
                Shader sh = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
                lightningMaterial = new Material(sh) { color = mainColor };
            }
        }

        private void Update()
        {
            // Block lightning casting if any dialogue is running
            if (DialogueUI.Instance != null && DialogueUI.Instance.IsDialogueActive) return;

            // Check if the lightning ability is unlocked via quest manager
            if (QuestManager.Instance != null && !QuestManager.IsLightningUnlocked)
            {
                // Without a quest manager in the scene the ability stays usable. With one, casting
                // waits until lightning is reported unlocked.
                return;
            }

            Mouse mouse = Mouse.current;
            // wasPressedThisFrame is true only on the frame of the press, so holding the button
            // casts once.
            if (mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                if (Time.time - lastAttackTime >= attackCooldown)
                {
                    TryCastChainLightning();
                }
            }
        }

        public void TryCastChainLightning()
        {
            if (mainCamera == null) mainCamera = Camera.main;
            // Without a camera the cursor cannot become a ray, so the cast is dropped and the
            // cooldown is not started.
            if (mainCamera == null) return;

            Mouse mouse = Mouse.current;
            if (mouse == null) return;

            Vector3 startPos = shootPoint != null ? shootPoint.position : transform.position + Vector3.up * 1.2f;

            Vector3 mousePos = mouse.position.ReadValue();
            Ray ray = mainCamera.ScreenPointToRay(mousePos);

            Vector3 aimPoint;
            // The plane is horizontal, 0.2 above the character's pivot height. Only the height of
            // the given point matters; its x and z do not.
            Plane plane = new Plane(Vector3.up, new Vector3(0f, transform.position.y + 0.2f, 0f));
            // Raycast returns false when the ray is parallel to the plane or meets it behind the
            // camera.
            if (plane.Raycast(ray, out float distance))
            {
                aimPoint = ray.GetPoint(distance);
                // Flattening the aim to the start height keeps the direction horizontal. For
                // example, a hit at (4, 0.2, 3) from a start at (0, 1.2, 0) becomes (4, 1.2, 3).
                aimPoint.y = startPos.y;
            }
            else
            {
                // Without a plane hit, the orb is aimed maxDistance straight ahead of the
                // character.
                aimPoint = startPos + transform.forward * maxDistance;
                aimPoint.y = startPos.y;
            }

            // Spawn the fast-moving visual lightning orb projectile
            GameObject orbObj = new GameObject("LightningOrb");
            // The orb destroys itself when it strikes or runs out of range, so nothing here keeps
            // a reference to it.
            LightningProjectile orb = orbObj.AddComponent<LightningProjectile>();
            orb.Initialize(startPos, aimPoint, lightningMaterial, lightningSound);
            // The cooldown starts only once an orb has spawned. The early returns above leave
            // lastAttackTime unchanged.
            lastAttackTime = Time.time;
        }

        /// <summary>
        /// Nothing calls this; the projectile performs its own chain.
        /// </summary>
        private void ExecuteChainLightning(Vector3 startPos, Vector3 aimPoint, LightningTarget directHitTarget)
        {
            List<Vector3> chainPoints = new List<Vector3>();
            HashSet<LightningTarget> visitedTargets = new HashSet<LightningTarget>();

            chainPoints.Add(startPos);

            if (directHitTarget != null)
            {
                LightningTarget currentTarget = directHitTarget;
                while (currentTarget != null && visitedTargets.Count < maxChainTargets)
                {
                    visitedTargets.Add(currentTarget);
                    Vector3 targetPos = currentTarget.HitPosition;
                    chainPoints.Add(targetPos);

                    currentTarget.OnStruckByLightning(chainPoints[chainPoints.Count - 2]);

                    currentTarget = FindNextChainTarget(targetPos, visitedTargets, chainRadius);
                }
            }
            else
            {
                // Missed hit: a single segment towards the aim point
                chainPoints.Add(aimPoint);
            }

            if (lightningSound != null)
            {
                AudioSource.PlayClipAtPoint(lightningSound, startPos, 0.8f);
            }

            // Instantiate procedural geometry bolt lines
            for (int i = 0; i < chainPoints.Count - 1; i++)
            {
                CreateProceduralBolt(chainPoints[i], chainPoints[i + 1]);
            }
        }

        /// <summary>
        /// Returns the active, not yet visited LightningTarget whose hit position is horizontally
        /// nearest to originPoint and within radius. Targets farther than maxDistance horizontally
        /// from the shoot point are skipped. Returns null when no target qualifies.
        /// </summary>
        private LightningTarget FindNextChainTarget(Vector3 originPoint, HashSet<LightningTarget> visited, float radius)
        {
            Vector3 startPos = shootPoint != null ? shootPoint.position : transform.position + Vector3.up * 1.2f;

            // OverlapSphere matches collider shapes in 3D, so each candidate is measured again
            // below by its hit position with height ignored. Several colliders under one target
            // resolve to the same component and simply repeat the check.
            Collider[] hitColliders = Physics.OverlapSphere(originPoint, radius, targetMask);
            LightningTarget bestTarget = null;
            float closestDistToOrigin = float.MaxValue;

            foreach (Collider c in hitColliders)
            {
                LightningTarget target = c.GetComponentInParent<LightningTarget>();
                if (target != null && !visited.Contains(target) && target.gameObject.activeInHierarchy)
                {
                    Vector3 tPos = target.HitPosition;

                    // Restrict maximum distance from the player origin point
                    Vector3 toTarget = tPos - startPos;
                    toTarget.y = 0f;
                    // This limit is measured from the shoot point, not from the previous link in
                    // the chain.
                    if (toTarget.magnitude > maxDistance) continue;

                    // Calculate strict horizontal distance to ensure tight chaining between actual target origins
                    Vector3 reachFlat = originPoint;
                    reachFlat.y = 0f;
                    Vector3 targetFlat = tPos;
                    targetFlat.y = 0f;
                    float dist = Vector3.Distance(reachFlat, targetFlat);

                    // Verify target is within chainRadius and is the nearest one
                    if (dist <= radius && dist < closestDistToOrigin)
                    {
                        // The strict < above keeps the first-found target on a tie, so the order
                        // OverlapSphere returns decides between equally near targets.
                        closestDistToOrigin = dist;
                        bestTarget = target;
                    }
                }
            }

            return bestTarget;
        }

        private LightningTarget FindClosestTargetNearPoint(Vector3 point, float maxDist)
        {
            Collider[] hitColliders = Physics.OverlapSphere(point, maxDist, targetMask);
            LightningTarget bestTarget = null;
            float closestDist = float.MaxValue;

            foreach (Collider c in hitColliders)
            {
                LightningTarget target = c.GetComponentInParent<LightningTarget>();
                if (target != null && target.gameObject.activeInHierarchy)
                {
                    float dist = Vector3.Distance(point, target.HitPosition);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        bestTarget = target;
                    }
                }
            }
            return bestTarget;
        }

        /// <summary>
        /// Draws one jagged bolt. The end points are fixed; each inner point is spaced evenly from
        /// start to end and pushed sideways by a random amount up to jitterAmount.
        /// FadeAndDestroyBolt then fades and removes the object.
        /// </summary>
        private void CreateProceduralBolt(Vector3 start, Vector3 end)
        {
            GameObject boltObj = new GameObject("LightningBolt");
            LineRenderer lr = boltObj.AddComponent<LineRenderer>();

            lr.material = lightningMaterial;
            lr.startColor = mainColor;
            lr.endColor = mainColor;
            lr.startWidth = boltWidth;
            lr.endWidth = boltWidth * 0.5f;
            lr.positionCount = segmentsPerBolt;

            Vector3[] positions = new Vector3[segmentsPerBolt];
            positions[0] = start;
            positions[segmentsPerBolt - 1] = end;

            Vector3 dir = end - start;
            Vector3 perp = Vector3.Cross(Vector3.up, dir).normalized;
            // The sideways axis is horizontal and perpendicular to the bolt. For a vertical bolt
            // the cross product is zero, so world right is used instead.
            if (perp.sqrMagnitude < 0.01f) perp = Vector3.right;

            for (int i = 1; i < segmentsPerBolt - 1; i++)
            {
                // With 10 segments, t runs from 1/9 to 8/9, so the inner points sit at even ninths
                // of the span.
                float t = (float)i / (segmentsPerBolt - 1);
                Vector3 linearPos = Vector3.Lerp(start, end, t);
                Vector3 jitter = perp * Random.Range(-jitterAmount, jitterAmount);
                positions[i] = linearPos + jitter;
            }

            lr.SetPositions(positions);
            StartCoroutine(FadeAndDestroyBolt(boltObj, lr, boltDuration));
        }

        /// <summary>
        /// Fades alpha linearly from 1 to 0 over duration while keeping the bolt's colour, then
        /// destroys the bolt. At 60 fps, 0.18 s is about 11 frames.
        /// </summary>
        private System.Collections.IEnumerator FadeAndDestroyBolt(GameObject boltObj, LineRenderer lr, float duration)
        {
            float elapsed = 0f;
            Color startColor = lr.startColor;

            while (elapsed < duration)
            {
                // Stops early if the bolt was destroyed elsewhere; a destroyed Unity object
                // compares equal to null.
                if (boltObj == null) yield break;
                elapsed += Time.deltaTime;
                // On the last frame elapsed/duration can exceed 1, but Mathf.Lerp clamps it, so
                // alpha does not go below 0.
                float a = Mathf.Lerp(1f, 0f, elapsed / duration);
                Color c = new Color(startColor.r, startColor.g, startColor.b, a);
                lr.startColor = c;
                lr.endColor = c;
                yield return null;
            }
            if (boltObj != null) Destroy(boltObj);
        }
    }
}
