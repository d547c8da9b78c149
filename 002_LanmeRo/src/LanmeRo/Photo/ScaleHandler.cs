using UnityEngine;
using UnityEngine.EventSystems;

namespace LanmeRo.Photo
{
    /// <summary>
    /// Turns a two-finger pinch into a change of prop zoom, ignoring touches outside the given
    /// vertical band.
    /// </summary>
    public class ScaleHandler
    {
        public PhotoScreen PhotoScreen
        {
            get; private set;
        }

        private float excludeZoneMinY;
        private float excludeZoneMaxY;

        public ScaleHandler(PhotoScreen photoScreen, float minY, float maxY)
        {
            PhotoScreen = photoScreen;
            excludeZoneMinY = minY;
            excludeZoneMaxY = maxY;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (Input.touchCount == 2)
            {
                InitScale();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Input.touchCount == 2)
            {
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                // If any finger is outside the band the whole frame is skipped, so no zoom change
                // builds up there.
                if (touchZero.position.y < excludeZoneMinY ||
                    touchZero.position.y > excludeZoneMaxY ||
                    touchOne.position.y < excludeZoneMinY ||
                    touchOne.position.y > excludeZoneMaxY)
                    { return; }

                // Find the position in the previous frame of each touch.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Find the magnitude of the vector (the distance) between the touches in each frame.
                float prevTouchDeltaMag = Vector2.Distance(touchZeroPrevPos, touchOnePrevPos);
                float touchDeltaMag = Vector2.Distance(touchZero.position, touchOne.position);

                // Find the difference in the distances between each frame.
                float deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;

                // ... change the prop zoom based on the change in distance between the touches.
                PhotoScreen.ZoomProp(PhotoScreen.GetCurrentPropZoom() + deltaMagnitudeDiff * 0.01f);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {}

        public void Update()
        { }

        private void InitScale()
        {
            PhotoScreen.InitZoomPhase();
        }
    }
}
