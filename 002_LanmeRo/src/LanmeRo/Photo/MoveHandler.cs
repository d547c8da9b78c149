using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace LanmeRo.Photo
{
    /// <summary>
    /// Handle the move of 2D Image according to the drag
    /// </summary>
    public class MoveHandler
    {
        private Dictionary<int, PointerEventData> _pointerList;

        public PhotoScreen ScreenParent { get; private set; }

        public MoveHandler(PhotoScreen screen)
        {
            ScreenParent = screen;
            _pointerList = new Dictionary<int, PointerEventData>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Add throws if the same pointerId begins a drag twice without ending the first.
            _pointerList.Add(eventData.pointerId, eventData);
            ScreenParent.SetMoveType(eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {   

        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _pointerList.Remove(eventData.pointerId);
        }
        /// <summary>
        /// Update the move of 2D Image with Drag information
        /// </summary>
        public void Update()
        {
            Vector2 delta = Vector2.zero;

            foreach (KeyValuePair<int, PointerEventData> entry in _pointerList)
            {
                delta += entry.Value.delta;
            }

            // Dividing by the number of dragging pointers averages a multi-finger drag.
            if (delta != Vector2.zero)
            {
                delta /= _pointerList.Count;
                ScreenParent.ApplyDragSpecificBehaviour(delta);
            }            
        }
    }
}
