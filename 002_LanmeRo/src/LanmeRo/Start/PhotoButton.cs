/*
 * Raises the static photo open and close events from UI actions. Opening also logs a photobooth
 * session, but only when a handler is subscribed.
 */
using UnityEngine;

namespace LanmeRo.Start
{
    public class PhotoButton : MonoBehaviour
    {
        public void OpenPhoto()
        {
            if (OnOpenPhoto != null)
			{
				Statistics.LaunchPhotoboothSession("LandingScreenButton");
                OnOpenPhoto();	
			}
                
        }

        public void ClosePhoto()
        {
            if (OnClosePhoto != null)
                OnClosePhoto();
        }

        public delegate void OpenPhotoHandler();
        public delegate void ClosePhotoHandler();
        public static OpenPhotoHandler OnOpenPhoto;
        public static ClosePhotoHandler OnClosePhoto;
    }
}
