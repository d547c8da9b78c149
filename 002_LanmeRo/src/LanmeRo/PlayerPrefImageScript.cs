/*
 * Points the ImageLoaderComponent at the avatar URL saved in PlayerPrefs whenever the base class
 * asks for an update; a missing or empty value leaves the current image alone.
 */
using UnityEngine;
using LightJSON;
using LanmeRo.Graphics;

namespace LanmeRo
{
    [RequireComponent(typeof(ImageLoaderComponent))]
    public class PlayerPrefImageScript : AbstractPlayerPrefScript
    {
        protected override void UpdatePrefs(JSON setupJsonObject = null)
        {
            string imageUrl = PlayerPrefs.GetString("avatarUrl"); // The original url given by the web service
            ImageLoaderComponent imageComp = GetComponent<ImageLoaderComponent>();
			if (imageComp != null && (imageUrl != null && !imageUrl.Equals(string.Empty)))
            {
                imageComp.ImageUrl = imageUrl;
            }
        }
    }
}
