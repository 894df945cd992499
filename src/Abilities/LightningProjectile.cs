/*
 * Moves a spawned lightning orb in a straight horizontal line and resolves its strike. Initialize
 * must run first: it sets the start point, flattens the aim into a unit flight direction, and
 * builds the visual sphere and trail. Each Update advances the orb and spawns short-lived sparks.
 * It ends the flight once the horizontal distance from the start reaches maxDistance, and
 * otherwise tests for a LightningTarget within hitRadius. ExplodeAndDestroy runs at most once: on
 * a hit it chains from the first target to the nearest unvisited ones, strikes each and draws
 * bolts between them, then plays the sound and destroys the orb.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Shock.Abilities
{
    /// <summary>
    /// A fast-moving lightning orb projectile that flies towards the mouse aim point.
    /// Upon hitting a lightning target it triggers the chain lightning; on reaching max flight distance it disappears.
    /// </summary>
    public class LightningProjectile : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField] private float speed = 13f;
        /// <summary>
        /// Orbs made with AddComponent keep these initializer values; Initialize passes only
        /// positions, material and sound.
        /// </summary>
        [SerializeField] private float maxDistance = 10f;
        /// <summary>
        /// At 13 units/s and 60 fps the orb moves about 0.22 units per frame. That is well under
        /// twice this radius, so consecutive checks overlap.
        /// </summary>
        [SerializeField] private float hitRadius = 0.6f;

        [Header("Visual & Audio")]
        [SerializeField] private Material lightningMaterial;
        [SerializeField] private AudioClip hitSound;
        [SerializeField] private Color orbColor = new Color(0.35f, 0.85f, 1f, 1f);

        [Header("Chain Lightning Settings")]
        [SerializeField] private float chainRadius = 4.0f;
        /// <summary>
        /// Upper bound on strikes per hit, first target included. With 4, at most 3 bolts are
        /// drawn.
        /// </summary>
        [SerializeField] private int maxChainTargets = 4;
        /// <summary>
        /// Shared by the hit test and the chain search.
        /// </summary>
        [SerializeField] private LayerMask targetMask = ~0;

        private Vector3 startPosition;
        private Vector3 flyDirection;
        /// <summary>
        /// Stops Update and blocks a second explosion, because Destroy takes effect only at the end
        /// of the frame.
        /// </summary>
        private bool isExploded = false;
        private float sparkTimer = 0f;
        private HashSet<LightningTarget> visitedTargets = new HashSet<LightningTarget>();
        /// <summary>
        /// The orb's own material, made for each cast; it is destroyed with the orb.
        /// </summary>
        private Material orbMaterial;

        private void Awake()
        {
            if (targetMask == 0) targetMask = ~0;
        }

        /// <summary>
        /// Must be called right after AddComponent. Until then flyDirection is zero and the orb
        /// would not move.
        /// </summary>
        public void Initialize(Vector3 startPos, Vector3 targetPoint, Material mat, AudioClip sound)
        {
            startPosition = startPos;
            // Range is measured from startPosition, so the stored start and the transform are set
            // together.
            transform.position = startPos;
            lightningMaterial = mat;
            hitSound = sound;

            Vector3 dir = targetPoint - startPos;
            dir.y = 0f;
            // If the aim lies nearly straight above or below the start (flat length under about
            // 0.03), the orb's forward is used instead. For a new GameObject that is world +Z.
            if (dir.sqrMagnitude < 0.001f)
            {
                dir = transform.forward;
            }
            flyDirection = dir.normalized;

            CreateOrbVisuals();
        }

        private void CreateOrbVisuals()
        {
            GameObject visual = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            visual.transform.SetParent(transform);
            visual.transform.localPosition = Vector3.zero;
            // The primitive sphere is 1 unit across, so this gives a 0.45-unit orb. As a child, it
            // moves with the orb.
            visual.transform.localScale = Vector3.one * 0.45f;

            // Remove physical collider from the purely visual sphere
            Collider col = visual.GetComponent<Collider>();
            if (col != null) Destroy(col);

            Renderer rend = visual.GetComponent<Renderer>();
            if (rend != null)
            {
                Material mat = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color")) { color = orbColor };
                rend.material = mat;
                // Kept so OnDestroy can free this per-orb material. The trail, sparks and bolts
                // use lightningMaterial instead when one is given.
                orbMaterial = mat;
            }

            // Add an elegant flying TrailRenderer
            TrailRenderer trail = gameObject.AddComponent<TrailRenderer>();
            // A 0.08 s trail at 13 units/s stretches about 1 unit behind the orb.
            trail.time = 0.08f;
            trail.startWidth = 0.22f;
            trail.endWidth = 0f;
            trail.startColor = orbColor;
            trail.endColor = new Color(orbColor.r, orbColor.g, orbColor.b, 0f);
            
            if (lightningMaterial != null)
            {
                trail.material = lightningMaterial;
            }
            else
            {
                Shader shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
                trail.material = new Material(shader) { color = orbColor };
            }
        }

        private void OnDestroy()
        {
            // A material made in code is not freed with its renderer.
            if (orbMaterial != null) Destroy(orbMaterial);
        }

        private void Update()
        {
            if (isExploded) return;

            // Scaling by Time.deltaTime keeps the speed the same at any frame rate.
            float moveDist = speed * Time.deltaTime;
            transform.position += flyDirection * moveDist;

            // Spawn cute, sharp localized orb sparks
            sparkTimer += Time.deltaTime;
            // At most one spark is spawned per frame. Above 25 fps, sparks appear about every 0.04
            // s; below that, one per frame. Resetting to 0 drops any leftover time.
            if (sparkTimer >= 0.04f)
            {
                sparkTimer = 0f;
                SpawnFlyingSpark();
            }

            // Check maximum flight range
            Vector3 traveled = transform.position - startPosition;
            traveled.y = 0f;
            // Range is checked after moving and before the hit test, so on the frame the range
            // runs out no hit is tested.
            if (traveled.magnitude >= maxDistance)
            {
                ExplodeAndDestroy(null);
                return;
            }

            // Strict character-only collision checks
            CheckNpcCollision();
        }

        /// <summary>
        /// Draws a three-point jagged line near the orb. One end lies within 0.12 of the centre and
        /// the other within 0.45, with a midpoint up to 0.15 off their midline. Each spark lasts
        /// 0.07 s, so a few overlap at a time.
        /// </summary>
        private void SpawnFlyingSpark()
        {
            GameObject sparkObj = new GameObject("OrbSpark");
            LineRenderer sparkLr = sparkObj.AddComponent<LineRenderer>();
            
            if (lightningMaterial != null)
            {
                sparkLr.material = lightningMaterial;
            }
            else
            {
                Shader shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
                sparkLr.material = new Material(shader) { color = orbColor };
            }
            sparkLr.startColor = orbColor;
            sparkLr.endColor = orbColor;
            sparkLr.startWidth = 0.1f;
            sparkLr.endWidth = 0.02f;
            sparkLr.positionCount = 3;

            Vector3 offset1 = Random.insideUnitSphere * 0.12f;
            Vector3 offset2 = Random.insideUnitSphere * 0.45f;
            Vector3 p1 = transform.position + offset1;
            Vector3 p3 = transform.position + offset2;
            Vector3 p2 = Vector3.Lerp(p1, p3, 0.5f) + Random.insideUnitSphere * 0.15f;
            sparkLr.SetPositions(new Vector3[] { p1, p2, p3 });
            
            Destroy(sparkObj, 0.07f);
        }

        private void CheckNpcCollision()
        {
            // Triggers are ignored here. The first collider in returned order whose parents carry
            // an active LightningTarget wins, not the nearest one.
            Collider[] hits = Physics.OverlapSphere(transform.position, hitRadius, targetMask, QueryTriggerInteraction.Ignore);
            foreach (Collider c in hits)
            {
                LightningTarget target = c.GetComponentInParent<LightningTarget>();
                if (target != null && target.gameObject.activeInHierarchy)
                {
                    ExplodeAndDestroy(target);
                    return;
                }
            }
        }

        /// <summary>
        /// Called with null when the range runs out; that skips the chain but still plays the
        /// sound.
        /// </summary>
        private void ExplodeAndDestroy(LightningTarget initialTarget)
        {
            if (isExploded) return;
            isExploded = true;

            // Captured before Destroy. PlayClipAtPoint creates its own temporary source, so the
            // sound outlives this object.
            Vector3 explodePos = transform.position;

            if (initialTarget != null)
            {
                ExecuteChainLightning(initialTarget);
            }

            if (hitSound != null)
            {
                AudioSource.PlayClipAtPoint(hitSound, explodePos, 0.8f);
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Each step strikes the current target, records its hit position and searches around it
        /// for the nearest unvisited target. The loop ends after maxChainTargets strikes or when no
        /// next target is found.
        /// </summary>
        private void ExecuteChainLightning(LightningTarget firstTarget)
        {
            List<Vector3> chainPoints = new List<Vector3>();
            HashSet<LightningTarget> visitedTargets = new HashSet<LightningTarget>();

            LightningTarget currentTarget = firstTarget;

            for (int i = 0; i < maxChainTargets; i++)
            {
                if (currentTarget == null || visitedTargets.Contains(currentTarget)) break;

                visitedTargets.Add(currentTarget);
                Vector3 hitPos = currentTarget.HitPosition;
                chainPoints.Add(hitPos);

                if (chainPoints.Count > 1)
                {
                    // Later targets are struck from the previous target's hit position, so each
                    // target learns where its bolt came from. In a chain A, B, the orb strikes A
                    // and A's hit position strikes B.
                    currentTarget.OnStruckByLightning(chainPoints[chainPoints.Count - 2]);
                }
                else
                {
                    // The first target is struck from the orb's position.
                    currentTarget.OnStruckByLightning(transform.position);
                }

                // Find next target within chain radius, strictly character-only
                currentTarget = FindNextChainTarget(hitPos, visitedTargets);
            }

            // Render elegant jagged chain bolts between points
            for (int j = 0; j < chainPoints.Count - 1; j++)
            {
                // Bolts join consecutive targets only, so a hit on a single target draws none.
                CreateProceduralBolt(chainPoints[j], chainPoints[j + 1]);
            }
        }

        private LightningTarget FindNextChainTarget(Vector3 originPoint, HashSet<LightningTarget> visited)
        {
            if (targetMask == 0) targetMask = ~0; // An empty mask means all layers
            
            // Unlike the hit test, this overlap uses the project's default trigger setting.
            Collider[] hits = Physics.OverlapSphere(originPoint, chainRadius, targetMask);
            LightningTarget bestTarget = null;
            float closestDist = float.MaxValue;

            foreach (Collider c in hits)
            {
                LightningTarget target = c.GetComponentInParent<LightningTarget>();
                if (target != null && !visited.Contains(target) && target.gameObject.activeInHierarchy)
                {
                    Vector3 reachFlat = originPoint;
                    reachFlat.y = 0f;
                    Vector3 targetFlat = target.HitPosition;
                    targetFlat.y = 0f;
                    float dist = Vector3.Distance(reachFlat, targetFlat);

                    // On a tie the first target found is kept.
                    if (dist <= chainRadius && dist < closestDist)
                    {
                        closestDist = dist;
                        bestTarget = target;
                    }
                }
            }
            return bestTarget;
        }

        /// <summary>
        /// Uses the same jitter layout as the caster's bolts, with fixed values: 10 points, up to
        /// 0.22 sideways, and width tapering from 0.18 to 0.09. The bolt is removed whole after 0.2
        /// s instead of fading.
        /// </summary>
        private void CreateProceduralBolt(Vector3 start, Vector3 end)
        {
            GameObject boltObj = new GameObject("LightningBolt");
            LineRenderer lr = boltObj.AddComponent<LineRenderer>();

            if (lightningMaterial != null)
            {
                lr.material = lightningMaterial;
            }
            else
            {
                Shader shader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Color");
                lr.material = new Material(shader) { color = orbColor };
            }
            lr.startColor = orbColor;
            lr.endColor = orbColor;
            lr.startWidth = 0.18f;
            lr.endWidth = 0.09f;

            int segments = 10;
            lr.positionCount = segments;

            Vector3[] positions = new Vector3[segments];
            positions[0] = start;
            positions[segments - 1] = end;

            Vector3 dir = end - start;
            Vector3 perp = Vector3.Cross(Vector3.up, dir).normalized;
            if (perp.sqrMagnitude < 0.01f) perp = Vector3.right;

            for (int i = 1; i < segments - 1; i++)
            {
                float t = (float)i / (segments - 1);
                Vector3 linearPos = Vector3.Lerp(start, end, t);
                Vector3 jitter = perp * Random.Range(-0.22f, 0.22f);
                positions[i] = linearPos + jitter;
            }

            lr.SetPositions(positions);
            Destroy(boltObj, 0.2f);
        }
    }
}
