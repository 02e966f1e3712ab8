// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (not the real engine): lifecycle state and coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal int seq;
        [NonSerialized] internal bool awoken, started, inScene, live;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        // Called once a frame after Update and the coroutines, while the component is live.
        internal virtual void EngineUpdate() { }
        // Called when the component or its object is really destroyed.
        internal virtual void OnEngineDestroy() { }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (go != null) EngineLoop.Sync(this); }
        }

        public bool isActiveAndEnabled => live;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!inScene)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = this, routine = routine };
            EngineLoop.coroutines.Add(co);
            EngineLoop.Advance(co);
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in EngineLoop.coroutines.ToArray()) if (co.owner == this && co.routine == routine) EngineLoop.Stop(co);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineLoop.coroutines.ToArray()) if (co.owner == this) EngineLoop.Stop(co);
        }
    }
}
