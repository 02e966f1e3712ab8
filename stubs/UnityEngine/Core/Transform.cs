// Stand-in for UnityEngine.Transform and RectTransform (not the real engine): local TRS values composed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;
        [NonSerialized] Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = Quaternion.Normalize(value); }  // kept unit length, as Unity does (zero gives identity)
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? Quaternion.Normalize(value) : Quaternion.Inverse(_parent.rotation) * Quaternion.Normalize(value);
        }

        /// <summary>
        /// Multiplies the local scales up the parent chain one axis at a time and ignores
        /// rotations; Unity derives lossyScale from the world matrix, so under a rotated parent
        /// with non-uniform scale the two differ.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Mul(_parent.lossyScale, _localScale);

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value.x, value.y, value.z); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Inv(float s) => s == 0f ? 0f : 1f / s;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x * Inv(b.x), a.y * Inv(b.y), a.z * Inv(b.z));

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = _localPosition + _localRotation * Mul(_localScale, p);
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
        }

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public Transform parent { get => _parent; set => SetParent(value); }

        public Transform root => _parent == null ? this : _parent.root;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy, wasPrefab = gameObject.IsPrefab;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                _localScale = p == null ? scale : Div(scale, p.lossyScale);
            }
            if (gameObject.IsPrefab && !wasPrefab) EngineLoop.Silence(gameObject);
            else if (gameObject.activeInHierarchy != wasActive || gameObject.IsPrefab != wasPrefab) EngineLoop.SyncTree(gameObject);
        }

        internal void SetParentRaw(Transform p)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) == null) return null;
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// A plain stored value in this stub that never touches localPosition; in Unity, setting
        /// anchoredPosition moves the transform's local position.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// The size comes from sizeDelta alone; Unity adds the parent rect's size times the anchor
        /// span, so the two agree only when the anchors coincide.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
