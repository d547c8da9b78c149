/*
 * Shows the name saved in PlayerPrefs in the assigned Text at start and on each setup or profile
 * message.
 */
using UnityEngine;
using UnityEngine.UI;
using LightJSON;

namespace LanmeRo
{
    [RequireComponent(typeof(Text))]
    public class PlayerPrefNameScript : AbstractPlayerPrefScript
    {
        protected override void UpdatePrefs(JSON setupJsonObject = null)
        {
            if (customComponent is Text) // The object must be a Text
            {
                (customComponent as Text).text = PlayerPrefs.GetString("name");
            }
        }
    }
}
