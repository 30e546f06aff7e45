// Stand-in for Unity's UnityEngine.Transform and RectTransform (plain C#, no engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>Position, rotation, scale and the parent/child hierarchy of a GameObject.</summary>
	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal Transform() {}

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		/// <summary>Children at the time of the call, so destroying while iterating is safe.</summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 position {
			get { return parentTransform != null ? parentTransform.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation {
			get { return parentTransform != null ? parentTransform.rotation * localRotation : localRotation; }
			set { localRotation = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
		}

		public Vector3 lossyScale {
			get { return parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale; }
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentTransform != null ? parentTransform.TransformPoint(p) : p;
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 p = parentTransform != null ? parentTransform.InverseTransformPoint(point) : point;
			return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}

		public void SetParent(Transform parent) {
			SetParent(parent, true);
		}

		/// <summary>Moves under parent (null: root); worldPositionStays keeps the world pose.</summary>
		public void SetParent(Transform parent, bool worldPositionStays) {
			if (parent == parentTransform) return;
			for (Transform t = parent; t != null; t = t.parentTransform) {
				if (t == this) return;
			}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = parent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
				localScale = parent != null ? Divide(worldScale, parent.lossyScale) : worldScale;
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive) {
				if (isActive) EngineHost.Activate(gameObject);
				else EngineHost.Deactivate(gameObject);
			}
		}

		internal virtual void CopyTo(Transform target) {
			target.localPosition = localPosition;
			target.localRotation = localRotation;
			target.localScale = localScale;
		}

		private static Vector3 Divide(Vector3 a, Vector3 b) {
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}

	/// <summary>A UI transform: a rectangle of sizeDelta around the pivot; anchoredPosition is the local x/y.</summary>
	public sealed class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition {
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect {
			// In Unity the rect's size is the parent's size times the anchor spread (anchorMax
			// minus anchorMin) plus sizeDelta. This stub has no anchors, so it matches Unity only
			// when both anchors are equal.
			get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
		}

		/// <summary>Fills corners with bottom-left, top-left, top-right, bottom-right in world space.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray) {
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		internal override void CopyTo(Transform target) {
			base.CopyTo(target);
			if (target is RectTransform rt) {
				rt.sizeDelta = sizeDelta;
				rt.pivot = pivot;
			}
		}
	}
}
