// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the hierarchy, local and world positions, UI rectangles.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] Vector3 localPositionValue;
        [NonSerialized] Quaternion localRotationValue = Quaternion.identity;
        [NonSerialized] Vector3 localScaleValue = Vector3.one;

        public bool hasChanged { get; set; }

        internal virtual void CopyFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localRotationValue = other.localRotationValue;
            localScaleValue = other.localScaleValue;
            parentTransform = other.parentTransform;
        }

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Each axis is the parent's lossyScale times the local scale, and every rotation in the
        /// chain is ignored. Unity instead derives lossyScale from the full world matrix, so a
        /// rotated parent with non-uniform scale gives a different value there.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = localScaleValue;
                return parentTransform == null ? s : Vector3.Scale(parentTransform.lossyScale, s);
            }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return localToWorldMatrix.MultiplyPoint3x4(p);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(new Vector3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(p);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z)
        {
            return InverseTransformPoint(new Vector3(x, y, z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Quaternion.Inverse(rotation) * d;
        }

        public Vector3 TransformVector(Vector3 v)
        {
            return localToWorldMatrix.MultiplyVector(v);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            return worldToLocalMatrix.MultiplyVector(v);
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir);
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            var wasActive = go.activeInHierarchy;
            var worldPos = position;
            var worldRot = rotation;
            var worldScale = lossyScale;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            OnParentChanged();
            EngineLoop.OnActiveChanged(go, wasActive);
            // Only OnTransformParentChanged is sent, to this object. Unity also sends
            // OnTransformChildrenChanged to the old and the new parent, and this stub never does.
            Messages.Send(this, "OnTransformParentChanged", null);
        }

        internal virtual void OnParentChanged()
        {
        }

        static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            var parts = n.Split('/');
            var t = this;
            foreach (var part in parts)
            {
                if (part.Length == 0) continue;
                t = part == ".." ? t.parentTransform : t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentTransform)
            {
                if (t == p) return true;
            }
            return false;
        }

        /// <summary>
        /// A root transform gives 0 here. Unity returns its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex()
        {
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is. Unity reorders it among the scene's root
            // objects.
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void DetachChildren()
        {
            foreach (var child in children.ToArray()) child.SetParent(null, true);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        [NonSerialized] Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        [NonSerialized] Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        [NonSerialized] Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        [NonSerialized] Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            var r = other as RectTransform;
            if (r == null) return;
            anchorMinValue = r.anchorMinValue;
            anchorMaxValue = r.anchorMaxValue;
            sizeDeltaValue = r.sizeDeltaValue;
            pivotValue = r.pivotValue;
        }

        // The parent's rectangle in its local space: a RectTransform parent's rect, else the screen.
        Rect ParentRect
        {
            get
            {
                var p = parentTransform as RectTransform;
                if (p != null) return p.rect;
                return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var anchor = Vector2.Lerp(anchorMinValue, anchorMaxValue, 0f) + Vector2.Scale(anchorMaxValue - anchorMinValue, pivotValue);
                return pr.min + Vector2.Scale(pr.size, anchor);
            }
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        /// <summary>
        /// Changing the size here sends no OnRectTransformDimensionsChange. Unity sends it to the
        /// components of a RectTransform whose rectangle changes.
        /// </summary>
        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set
            {
                var p = value + AnchorReference;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set
            {
                var delta = value - offsetMin;
                sizeDeltaValue -= delta;
                anchoredPosition += Vector2.Scale(delta, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set
            {
                var delta = value - offsetMax;
                sizeDeltaValue += delta;
                anchoredPosition += Vector2.Scale(delta, pivotValue);
            }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            var m = localToWorldMatrix;
            for (var i = 0; i < 4; i++) corners[i] = m.MultiplyPoint3x4(corners[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentRect.size;
            var i = (int)axis;
            var s = sizeDeltaValue;
            s[i] = size - parentSize[i] * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            var end = edge == Edge.Top || edge == Edge.Right;
            var anchorValue = end ? 1f : 0f;
            var min = anchorMinValue;
            var max = anchorMaxValue;
            min[axis] = anchorValue;
            max[axis] = anchorValue;
            anchorMinValue = min;
            anchorMaxValue = max;
            var s = sizeDeltaValue;
            s[axis] = size;
            sizeDeltaValue = s;
            var a = anchoredPosition;
            a[axis] = end ? -inset - size * (1f - pivotValue[axis]) : inset + size * pivotValue[axis];
            anchoredPosition = a;
        }

        /// <summary>
        /// Empty in this stub, since rect, anchoredPosition and the offsets are computed on every
        /// read. Unity uses it to recompute its cached rectangle data.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
        }
    }
}
