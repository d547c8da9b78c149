/*
 * Disconnects the shared WSManagerScript instance when the loading panel's cancel button is
 * tapped.
 */
using UnityEngine;
using LanmeRo.Network;

namespace LanmeRo
{
    public class LoadingPanelController : MonoBehaviour
    {
        public void CancelButtonTapped()
        {
            WSManagerScript.Instance.Disconnect();
        }
    }
}
