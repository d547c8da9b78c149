/*
 * Base component for list items. Its virtual click, focus and model hooks do nothing unless
 * overridden, and every item shares one static ItemTappedEvent, which subclasses raise through
 * RaiseItemTappedEvent.
 */
using UnityEngine;

namespace LanmeRo
{
namespace Misc
{
    public class AbstractItemScript : MonoBehaviour
    {
        public delegate void ItemTapped(ItemAction highlightedAction);
        public static event ItemTapped ItemTappedEvent;

        public virtual void OnClick(){}
        public virtual void OnFocus(){}
        public virtual void TriggerOnFocusActivity(){}
        public virtual void SetModel(object model, int index){ }        

        protected static void RaiseItemTappedEvent(ItemAction action)
        {
            if (ItemTappedEvent != null)
                ItemTappedEvent(action);
        }
    }
}
}
