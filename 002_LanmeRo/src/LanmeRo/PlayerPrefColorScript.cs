/*
 * Tints the assigned Graphic with the red, green and blue values saved in PlayerPrefs, keeping its
 * alpha; the base class runs this at start and on setup or profile messages.
 */
using UnityEngine;
using UnityEngine.UI;
using LightJSON;

namespace LanmeRo
{
    [RequireComponent(typeof(Graphic))]
    public class PlayerPrefColorScript : AbstractPlayerPrefScript
    {
        protected override void UpdatePrefs(JSON setupJsonObject = null)
        {
            if (customComponent is Graphic) // The object must be an Image or a Text
            {
                (customComponent as Graphic).color = new Color(
                    PlayerPrefs.GetFloat("red"),
                    PlayerPrefs.GetFloat("green"),
                    PlayerPrefs.GetFloat("blue"),
                    (customComponent as Graphic).color.a);                    
            }
        }
    }
}
