// Stand-in for the Unity engine's attributes (UnityEngine.SerializeField, RequireComponent, Range, AddComponentMenu, ExecuteInEditMode, Serialization.FormerlySerializedAs, AOT.MonoPInvokeCallback): plain markers the app's classes carry.
using System;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class ExecuteInEditMode : Attribute
    {
    }

    // Read by GameObject.AddComponent, which adds the required component first.
    public class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public readonly Type m_Type1;
        public readonly Type m_Type2;

        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }

    /// <summary>
    /// Derives from Attribute alone here; Unity's derives from PropertyAttribute.
    /// </summary>
    public class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The name and order are dropped, whereas Unity keeps them as componentMenu and
        /// componentOrder.
        /// </summary>
        public AddComponentMenu(string menuName, int order)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace AOT
{
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
