/*
 * Turns a two-finger twist into a rotation of the PhotoScreen. Drag begin and end events keep a
 * dictionary of active pointers keyed by pointerId. When the second pointer arrives, it starts a
 * gesture, and each Update adds the signed angle between last frame's and this frame's line
 * joining the two pointers. The running total is then passed to Screen.Rotate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LanmeRo.Photo
{
    public class RotateHandler
    {
        public enum RotateState
        {
            Rotating,
            Rotate_none
        }

        private RotateState _rotateState = RotateState.Rotate_none;

        private Dictionary<int, PointerEventData> _pointerList;
        private float _globalAngle;

        public PhotoScreen Screen
        {
            get;
            private set;
        }

        public RotateHandler(PhotoScreen screen)
        {
            Screen = screen;

            _pointerList = new Dictionary<int, PointerEventData>();
            _globalAngle = 0;
            _rotateState = RotateState.Rotate_none;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Dictionary.Add throws on a pointerId that is already present.
            _pointerList.Add(eventData.pointerId, eventData);

            // Rotation starts only on reaching exactly two pointers; a third pointer does not
            // restart it.
            if (_pointerList.Count == 2)
            {
                InitRotate();
            }
        }

        public void OnDrag(PointerEventData eventData)
        { }

        public void OnEndDrag(PointerEventData eventData)
        {
            _pointerList.Remove(eventData.pointerId);
            // Dropping below two pointers ends the gesture and zeroes the angle.
            if (_pointerList.Count < 2)
            {
                ResetRotate();
            }
        }

        public void Update()
        {
            if (_rotateState == RotateState.Rotating &&
                Input.touchCount >= 2)
            {
                List<Vector2> positionList = new List<Vector2>();
                List<Vector2> deltaList = new List<Vector2>();

                foreach (var pair in _pointerList)
                {
                    positionList.Add(pair.Value.position);
                    deltaList.Add(pair.Value.delta);
                }

                if (_pointerList.Count >= 2)
                {
                    // A1 is the direction from pointer 0 to pointer 1 last frame (positions minus
                    // deltas), A2 the same direction now; the sign of their 2D cross product sets
                    // the turn direction. Example: A1 (1,0) and A2 (0,1) give an angle of 90 and a
                    // cross of 1, so +90. Swapping which pointer comes first negates both vectors
                    // and leaves the result unchanged.
                    Vector2 A1 = (positionList[1] - deltaList[1] - (positionList[0] - deltaList[0])).normalized;
                    Vector2 A2 = (positionList[1] - positionList[0]).normalized;
                    _globalAngle += Vector2.Angle(A1, A2) * Mathf.Sign(A1.x * A2.y - A2.x * A1.y);

                    // Passes the total since InitRotate, not the change for this frame.
                    Screen.Rotate(_globalAngle);
                }
            }
        }

        private void InitRotate()
        {
            Screen.InitRotate();

            _globalAngle = 0;
            _rotateState = RotateState.Rotating;
        }

        private void ResetRotate()
        {
            _globalAngle = 0;
            _rotateState = RotateState.Rotate_none;
        }
    }
}
