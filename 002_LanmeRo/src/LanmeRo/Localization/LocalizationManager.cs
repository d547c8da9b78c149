using UnityEngine;
using System.Collections.Generic;
using LanmeRo.Misc;

namespace LanmeRo.Localization
{
    public class LocalizationManager : MonoBehaviour
    {
        private int _languageIndex;

        public bool isDebugMode = false;

        public static LocalizationManager Instance { get; private set; }

        private void Awake() 
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            SystemLanguage language = Application.systemLanguage;
            if (language == SystemLanguage.Chinese)
            {
#if UNITY_IOS || UNITY_EDITOR || UNITY_ANDROID
                if (GetSystemLanguage().ToUpper().EndsWith("T"))
                    language = SystemLanguage.ChineseTraditional;
                else
                    language = SystemLanguage.ChineseSimplified;
#else
                language = SystemLanguage.ChineseSimplified;
#endif
            }
            _languageIndex = System.Array.IndexOf(StringDatabase.languages, language);
            if (_languageIndex == -1)
            {
                _languageIndex = System.Array.IndexOf(StringDatabase.languages, SystemLanguage.English);
            }
        }

        public string GetLocalizedString(int locId, Dictionary<string, string> customValues = null)
        {
            if (locId == 0)
            {
                return string.Empty;
            }

            string[] locArray = null;
            if (StringDatabase.strings.TryGetValue(locId, out locArray))
            {
                string localisedString = locArray[_languageIndex];
                if (localisedString == null)
                {
                    return "<MISSING_PHONE:" + StringDatabase.languages[_languageIndex] + ":" + locId + ">";
                }
                else
                {
                    if (customValues != null)
                    {
                        localisedString = StringProcessor.formatCustomizableString(localisedString, customValues);
                    }

                    localisedString = StringProcessor.removeMarkers(localisedString);

                    if (isDebugMode)
                    {
                        localisedString = "[" + locId.ToString() + "] " + localisedString;
                    }
                    return localisedString;
                }
            }
            else
            {
                return "<MISSING_PHONE:" + locId + ">";
            }
        }

        public string GetEnglishLocalizedString(int locId)
        {
            if (locId == 0)
            {
                return string.Empty;
            }

            string[] locArray = null;
            if (StringDatabase.strings.TryGetValue(locId, out locArray))
            {
                int englishIndex = System.Array.IndexOf(StringDatabase.languages, SystemLanguage.English);
                string localisedString = locArray[englishIndex];
                if (localisedString == null)
                {
                    return "<MISSING_PHONE:" + StringDatabase.languages[englishIndex] + ":" + locId + ">";
                }
                else
                {
                    return localisedString;
                }
            }
            else
            {
                return "<MISSING_PHONE:" + locId + ">";
            }
        }

        public string GetSystemLanguage()
        {
#if UNITY_ANDROID
            using (var localeInfo = new AndroidJavaClass("com.valdemex.jd.locale.LocaleInfo"))
            {
                return localeInfo.CallStatic<string>("getLanguage");
            }
#else
            return Application.systemLanguage.ToString();
#endif
        }

        public string GetSystemCountry()
        {
#if UNITY_ANDROID
            using (var localeInfo = new AndroidJavaClass("com.valdemex.jd.locale.LocaleInfo"))
            {
                return localeInfo.CallStatic<string>("getCountry");
            }
#else
            return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
#endif
        }
    }
}
