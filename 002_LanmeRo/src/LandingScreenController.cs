/*
 * Forwards a photo-open request to the handler stored in the static OnOpenPhoto delegate, and logs
 * an error when none is set.
 */
using UnityEngine;
using LanmeRo;
using LanmeRo.Network;
using LightJSON;

public class LandingScreenController : MonoBehaviour
{
    public delegate void OpenPhotoHandler();

    public static OpenPhotoHandler OnOpenPhoto;

    public void OpenPhoto()
    {
        if (OnOpenPhoto != null)
        {
            OnOpenPhoto();
        }
        else
        {
            Debug.LogError("[ActivityToolBarScreen::OpenPhoto()] OnOpenPhoto was null.");
        }
    }
}
