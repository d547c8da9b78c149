using UnityEngine;

namespace LanmeRo.Localization
{
    [RequireComponent(typeof(LocalizedText))]
    public class LocIdPerPlatform : MonoBehaviour
    {
        public int locIdIos = -1;
        public int locIdWin = -1;
        public int locIdAndroid = -1;

        public void Awake()
        {
            int locId = -1;

#if UNITY_IOS
			if (locIdIos != -1) locId = locIdIos;
#elif UNITY_ANDROID
            if (locIdAndroid != -1) locId = locIdAndroid;
#else
			if (locIdWin != -1) locId = locIdWin;
#endif

            LocalizedText localizedText = GetComponent<LocalizedText>();

            if (locId != -1)
            {
                localizedText.SetLocId(locId);
            }
        }
    }
}
