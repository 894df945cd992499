// Stand-in for the Unity engine (not Unity itself): Transform, with local values and world
// values that follow the parent's position, rotation and scale.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        internal Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        internal Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// With worldPositionStays the world position, rotation and scale are kept; otherwise the
        /// local values are.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            if (gameObject.activeInHierarchy != wasActive) Engine.Refresh(gameObject);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// A direct child by name, or null.
        /// </summary>
        public Transform Find(string childName)
        {
            // Compares the whole name against direct children only. Unity's Transform.Find also
            // treats a name containing slashes as a path down through grandchildren.
            return children.Find(c => c.name == childName);
        }
    }
}
