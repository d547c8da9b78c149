using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo.Graphics
{
    [RequireComponent(typeof(RawImage))]
    public class TexturePerPlatformScript : MonoBehaviour
    {
        public Texture2D IosTexture;
        public Texture2D WindowsTexture;
        public Texture2D AndroidTexture;

        public void Awake()
        {
            Texture2D texture = null;
            
            RawImage image = GetComponent<RawImage>();

#if UNITY_IOS || UNITY_IPHONE
            if (IosTexture != null)
            {
                texture = IosTexture;
            }
#elif UNITY_WP8 || UNITY_WSA || UNITY_WINRT
            if (WindowsTexture !=null)
            {
                texture = WindowsTexture;
            }
#elif UNITY_ANDROID
            if (AndroidTexture != null)
            {
                texture = AndroidTexture;
            }
#endif

            if(texture!=null)
            {
                image.texture = texture;   
            }
        }
    }
}
