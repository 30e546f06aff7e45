/*
 * Captures a Transform's position, rotation and scale as an immutable snapshot in either local or
 * world space, built from values or from a live Transform. Lerp blends two snapshots of the same
 * space, and SetOn writes a snapshot back using the matching set of Transform properties, so
 * states can be copied or interpolated between objects.
 */
using System;
using UnityEngine;

namespace GameCommon
{
    public class TransformState
    {
        public readonly Vector3 position;
        public readonly Quaternion rotation;
        public readonly Vector3 scale;
        /// <summary>
        /// Selects which properties SetOn writes, and must match between the two states passed to
        /// Lerp.
        /// </summary>
        public readonly bool isLocal;

        protected TransformState(Vector3 position, Quaternion rotation, Vector3 scale, bool isLocal)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            this.isLocal = isLocal;
        }

        public static TransformState FromValues(Vector3 position, Quaternion rotation, Vector3 scale, bool local)
        {
            return new TransformState(position, rotation, scale, local);
        }

        public static TransformState FromLocal(Transform transform)
        {
            return new TransformState(transform.localPosition, transform.localRotation, transform.localScale, true);
        }

        public static TransformState FromGlobal(Transform transform)
        {
            // lossyScale is the approximate world scale, so a global snapshot may not reproduce a
            // skewed hierarchy exactly.
            return new TransformState(transform.position, transform.rotation, transform.lossyScale, false);
        }

        public static TransformState Lerp(TransformState start, TransformState end, float amount)
        {
            // Blending local and world coordinates would mix unrelated spaces, so mismatched
            // states are rejected.
            if (start.isLocal != end.isLocal)
            {
                throw new ArgumentException($"Incompatible state types: start local={start.isLocal} and end local={end.isLocal}");
            }

            // Unclamped, so amounts outside 0 to 1 extrapolate: positions 0 and 2 at amount 1.5
            // give 3.
            return new TransformState(
                Vector3.LerpUnclamped(start.position, end.position, amount),
                Quaternion.SlerpUnclamped(start.rotation, end.rotation, amount),
                Vector3.LerpUnclamped(start.scale, end.scale, amount),
                start.isLocal
            );
        }

        public static TransformState LerpLocal(Transform start, Transform end, float amount)
        {
            return Lerp(FromLocal(start), FromLocal(end), amount);
        }

        public static TransformState LerpGlobal(Transform start, Transform end, float amount)
        {
            return Lerp(FromGlobal(start), FromGlobal(end), amount);
        }

        /// <summary>
        /// The first argument receives the state read from the second.
        /// </summary>
        public static void SetLocal(Transform onTransform, Transform fromTransform)
        {
            FromLocal(fromTransform).SetOn(onTransform);
        }

        public static void SetGlobal(Transform onTransform, Transform fromTransform)
        {
            FromGlobal(fromTransform).SetOn(onTransform);
        }

        public void SetOn(Transform transform)
        {
            if (isLocal)
            {
                transform.localPosition = position;
                transform.localRotation = rotation;
                transform.localScale = scale;
            }
            else
            {
                transform.position = position;
                transform.rotation = rotation;
                // Unfortunately we cannot directly set the scale (since it's "world" readonly based on the parent). The
                // only way to do it is to temporarily remove the transform's parent (set to null), set the localScale,
                // and then put it back.
                Transform parentTransform = transform.parent;
                // Assigning parent keeps the world pose, so the position and rotation set above
                // survive. While detached, localScale equals world scale, and reattaching
                // recomputes it relative to the parent.
                transform.parent = null;
                transform.localScale = scale;
                transform.parent = parentTransform;
            }
        }
    }
}
