/*
 * Routes drag gestures on the photo screen to three gesture handlers (move, scale, rotate) that
 * share the PhotoScreen on the same object. Each drag event is passed to all three in that order,
 * and every frame their Update methods run in the same order.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LanmeRo.Photo
{
    public class PhotoInput : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        private MoveHandler _moveHandler;
        private ScaleHandler _scaleHandler;
        private RotateHandler _rotateHandler;
        private PhotoScreen _screen;
        /// <summary>
        /// Only the first two entries are read, once in Start, for their world y positions; fewer
        /// than two entries throws.
        /// </summary>
        public GameObject[] ExcludeZone;

        private void Start()
        {
            _screen = GetComponent<PhotoScreen>();
            // The handlers exist only after this call, so drag events are handled from Start
            // onward.
            InitHandlers();
        }

        void Update()
        {
            // Runs once per frame; MoveHandler averages the deltas of all pointers it is tracking.
            _moveHandler.Update();
            _scaleHandler.Update();
            _rotateHandler.Update();
        }

        /// <summary>
        /// Initialize all the handlers for the 2D Image action
        /// </summary>
        private void InitHandlers()
        {
            _moveHandler = new MoveHandler(_screen);
            _scaleHandler = new ScaleHandler(_screen, ExcludeZone[0].transform.position.y, ExcludeZone[1].transform.position.y);
            _rotateHandler = new RotateHandler(_screen);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Each handler records the pointer itself, so MoveHandler can track several fingers by
            // pointer id.
            _moveHandler.OnBeginDrag(eventData);
            _scaleHandler.OnBeginDrag(eventData);
            _rotateHandler.OnBeginDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            _moveHandler.OnDrag(eventData);
            _scaleHandler.OnDrag(eventData);
            _rotateHandler.OnDrag(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _moveHandler.OnEndDrag(eventData);
            _scaleHandler.OnEndDrag(eventData);
            _rotateHandler.OnEndDrag(eventData);
        }
    }
}
