/*
 * Base for lobby items configured from JSON. Assigning jsonObject sets the image, the initial
 * highlight and the action list, and a click raises the tapped event with the first action.
 */
using UnityEngine;
using System.Collections.Generic;
using LightJSON;
using LanmeRo.Graphics;
using LanmeRo.Misc;

namespace LanmeRo.Lobby
{
    public class LobbyItemBase : AbstractHighlightItemScript
    {
        public List<ItemAction> actions;
        public ItemAction defaultAction;

        public ImageLoaderComponent imageLoader;

        protected JSON _jsonObject;

        public virtual JSON jsonObject
        {
            get { return _jsonObject; }
            set
            {
                _jsonObject = value;

                if (imageLoader != null)
                {
                    imageLoader.ImageUrl = _jsonObject.GetFieldAsString("image", string.Empty);
                }

                // selectedOnEnter sets the starting highlight; when the field is absent, the item
                // starts unhighlighted.
                isHighlighted = _jsonObject.GetFieldAsBool("selectedOnEnter", false);

                actions = new List<ItemAction>();

                // The action list is rebuilt on each assignment, replacing any earlier actions.
                foreach (JSON actionJsonObject in _jsonObject.GetFieldAsArray("actions"))
                {
                    actions.Add(new ItemAction(actionJsonObject));
                }

                // The first action in the JSON is the default; with no actions there is no
                // default, and OnClick raises nothing.
                if (actions.Count > 0)
                {
                    defaultAction = actions[0];
                }
                else
                {
                    defaultAction = null;
                }
            }
        }

        public override void OnClick()
        {   
            base.OnClick();
            if (defaultAction != null)
            {
                RaiseItemTappedEvent(defaultAction);
            }
        }
    }
}
