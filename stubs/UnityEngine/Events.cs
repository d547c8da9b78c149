// Stand-in for the Unity engine API (UnityEngine.Events, UnityEngine.EventSystems, and the editor's UnityEditor.Events): listener lists
// with persistent calls, pointer data and the pointer handler interfaces.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // The persistent calls, as a prefab file saves them (a target object's method, with its one argument if any), beside
    // the runtime listeners. Instantiate gives each clone its own event, with the persistent calls on the clone's objects.
    public abstract class UnityEventBase
    {
        private readonly List<(Object target, MethodInfo method, object[] arguments)> _persistent = new List<(Object, MethodInfo, object[])>();

        internal void AddPersistent(Delegate call, params object[] arguments)
        {
            _persistent.Add(((Object)call.Target, call.Method, arguments));
        }

        internal UnityEventBase Clone(Func<Object, Object> remap)
        {
            var clone = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var (target, method, arguments) in _persistent)
                clone._persistent.Add((remap(target), method, arguments));
            return clone;
        }

        protected void InvokePersistent()
        {
            foreach (var (target, method, arguments) in _persistent.ToArray())
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }

    // Invoke calls the persistent calls, then a copy of the listeners' list, so a listener may add listeners.
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _calls.Add(call);
        }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in _calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            _calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent();
            foreach (UnityAction<T0> call in _calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // The editor's calls that save a persistent call into a prefab: the start builds its prefabs with them.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistent(call);
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(call, argument);
        }
    }
}
