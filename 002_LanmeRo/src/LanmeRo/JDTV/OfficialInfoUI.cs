using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo.JDTV
{
    public class OfficialInfoUI : MonoBehaviour
    {
        public OfficialInfoModel OfficialInfo;
        public Text Title;

        public void Refresh()
        {
            // Only the title is shown; the description is not used here.
            Title.text = OfficialInfo.Title;
        }
    }
}
