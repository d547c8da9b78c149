using UnityEngine;

// This script resizes the background to always cover the whole screen.
namespace LanmeRo.Misc
{
    public class BackgroundImageScript : MonoBehaviour
    {
        private RectTransform _rectTransform;

        void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            ResizeImage();
        }

        private void ResizeImage()
        {
            // Get the scale factor of the canvas
            Canvas canvas = GameObject.Find("/Canvas").GetComponent<Canvas>();
            // Scales the image so its larger side covers the larger screen side. For example, a
            // 2048-pixel screen with scaleFactor 2 gives 2048/1024/2 = 1.
            float scale = Mathf.Max(Screen.width, Screen.height) / 1024.0f / canvas.scaleFactor;
            _rectTransform.localScale = new Vector3(scale, scale, 1);
        }
    }
}
