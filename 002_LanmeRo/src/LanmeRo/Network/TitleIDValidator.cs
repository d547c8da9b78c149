using System;
using System.Collections.Generic;
using LanmeRo.Models;

namespace LanmeRo.Network
{
    public class TitleIDValidator
    {
        [Flags]
        public enum Phones
        {
            None = 0,
            Android = 1,
            Ios = 2,
            WindowsPhone = 4
        }

        private static TitleID[] _wiiUTitleIDs =
        {
            new TitleID( "0005000010179100", 2015, "NOA", Phones.None ),
            new TitleID( "0005000010179100", 2015, "NOE", Phones.None ),
            new TitleID( "00050000101B9000", 2016, "NOA", Phones.Android | Phones.Ios ),
            new TitleID( "00050000101B9800", 2016, "NOE", Phones.Android | Phones.Ios ),
            new TitleID( "00050000101EB200", 2017, "NOA", Phones.Android | Phones.Ios ),
            new TitleID( "00050000101EAA00", 2017, "NOE", Phones.Android | Phones.Ios ),
            new TitleID( "00050002101EB200", 2017, "NOA Demo", Phones.Android | Phones.Ios ),
            new TitleID( "00050002101EAA00", 2017, "NOE Demo", Phones.Android | Phones.Ios )
        };
        private static TitleID[] _ps4TitleIDs =
        {
            new TitleID( "CUSA00195", 2014, "SCEA", Phones.None ),
            new TitleID( "CUSA00189", 2014, "SCEE", Phones.None ),
            new TitleID( "CUSA00676", 2015, "SCEA", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA00677", 2015, "SCEE", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA01524", 2015, "China", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA02315", 2016, "SCEE", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA02450", 2016, "SCEA", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA02817", 2016, "SCEE Demo", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA02717", 2016, "SCEA Demo", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA04716", 2017, "SCEE", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA04707", 2017, "SCEA", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA04822", 2017, "SCEE Demo", Phones.Android | Phones.Ios ),
            new TitleID( "CUSA04925", 2017, "SCEA Demo", Phones.Android | Phones.Ios )
        };
        private static TitleID[] _xb1TitleIDs =
        {
            new TitleID( "1006362568", 2014, "EMEA/NCSA", Phones.None ),
            new TitleID( "1117499725", 2015, "EMEA/NCSA", Phones.Android | Phones.Ios ),
            new TitleID( "259480539", 2015, "China", Phones.Android | Phones.Ios ),
            new TitleID( "1206122062", 2016, "EMEA/NCSA", Phones.Android | Phones.Ios | Phones.WindowsPhone ),
            new TitleID( "709095448", 2016, "EMEA/NCSA Demo", Phones.Android | Phones.Ios | Phones.WindowsPhone ),
            new TitleID( "1003093254", 2017, "EMEA/NCSA", Phones.Android | Phones.Ios | Phones.WindowsPhone ),
            new TitleID( "101636728",  2017, "EMEA/NCSA Demo", Phones.Android | Phones.Ios | Phones.WindowsPhone ),
            new TitleID( "513359237",  2017, "China",Phones.Android | Phones.Ios  )
        };
        private static TitleID[] _pcTitleIDs =
        {
            new TitleID("PC-JD2017", 2017, "EMEA/NCSA", Phones.Android | Phones.Ios)
        };

        public static void ValidateTitleID(ConsoleServer.ConsoleType type, string titleID)
        {
            switch (type)
            {
                case ConsoleServer.ConsoleType.PC:
                    ValidateTitleIDPC( titleID );
                    break;
                case ConsoleServer.ConsoleType.WIIU:
                    ValidateTitleIDWiiU( titleID );
                    break;
                case ConsoleServer.ConsoleType.PS4:
                    ValidateTitleIDPS4( titleID );
                    break;
                default:
                    throw new Exception( "Invalid console type: " + type.ToString() );
            }
        }

        public enum Compatibility
		{
			Compatible,
			IncompatibleGame,
			IncompatiblePhone
		}

		public static Compatibility IsVersionCompatibleWithConsoleAndPhone( int version, ConsoleServer.ConsoleType consoleType )
		{
			Phones phoneType = Phones.None;
			#if UNITY_ANDROID
			phoneType = Phones.Android;
			#endif
			#if UNITY_IOS
			phoneType = Phones.Ios;
			#endif
			#if UNITY_WP8
			phoneType = Phones.WindowsPhone;
			#endif

			TitleID extractedTitleID = GetFirstTitleIDFromConsoleAndVersion (consoleType, version);
			// Null if version is 0 or not a known version of the console: no phone works with it.
			if (extractedTitleID == null) {
				return Compatibility.IncompatibleGame;
			}
            
			Phones phonesFromCurrentGame = extractedTitleID._phones;
			if (phonesFromCurrentGame == Phones.None) {
				return Compatibility.IncompatibleGame;
			} else if ((phonesFromCurrentGame & phoneType) == Phones.None) {
				return Compatibility.IncompatiblePhone;
			} else {
				return Compatibility.Compatible;
			}
		}

        public static bool IsJD2015TitleID(ConsoleServer.ConsoleType type, string titleID)
        {
            return ExtractGameVersion( type, titleID ) == 2015;
        }

        public static string[] GetPlatformTitleIDs( ConsoleServer.ConsoleType type )
        {
            TitleID[] list = null;
            var res = new List<string>();

            switch ( type )
            {
                case ConsoleServer.ConsoleType.X1:
                    list = _xb1TitleIDs;
                    break;
                case ConsoleServer.ConsoleType.PS4:
                    list = _ps4TitleIDs;
                    break;
                case ConsoleServer.ConsoleType.WIIU:
                    list = _wiiUTitleIDs;
                    break;
                case ConsoleServer.ConsoleType.PC:
                    list = _pcTitleIDs;
                    break;

            }
            WSManagerScript.Assert( list != null );
            foreach ( var titleID in list )
            {
                res.Add( titleID._titleID );
            }

            return res.ToArray();
        }

        public static int ExtractGameVersion( ConsoleServer.ConsoleType consoleType, string titleID )
        {
            TitleID[] list = null;

            switch ( consoleType )
            {
                case ConsoleServer.ConsoleType.X1:
                    list = _xb1TitleIDs;
                    break;
                case ConsoleServer.ConsoleType.PS4:
                    list = _ps4TitleIDs;
                    break;
                case ConsoleServer.ConsoleType.WIIU:
                    list = _wiiUTitleIDs;
                    break;
                case ConsoleServer.ConsoleType.PC:
                    list = _pcTitleIDs;
                    break;
            }
            WSManagerScript.Assert( list != null );
            foreach ( var knownTitleID in list )
            {
                if ( knownTitleID._titleID == titleID )
                    return knownTitleID._version;
            }

            return 0;
        }

        public static string GetTitleIDStringFromConsoleAndVersion(ConsoleServer.ConsoleType console, int version)
        {
            TitleID titleID = GetFirstTitleIDFromConsoleAndVersion( console, version );
            return titleID != null ? titleID._titleID : null;
        }


        private class TitleID
        {
            public readonly string _titleID;
            public readonly int _version;
            public readonly string _sku;
            public readonly Phones _phones;

            public TitleID(string titleID, int version, string sku, Phones phones)
            {
                _titleID = titleID;
                _version = version;
                _sku = sku;
                _phones = phones;
            }
        };

        static void ValidateTitleIDWiiU( string titleID )
        {
            foreach ( var knownTitleID in _wiiUTitleIDs )
            {
                if ( knownTitleID._titleID == titleID )
                    return;
            }
            throw new Exception( "Invalid title id: " + titleID );
        }

        static void ValidateTitleIDPS4( string titleID )
        {
            foreach ( var knownTitleID in _ps4TitleIDs )
            {
                if ( knownTitleID._titleID == titleID )
                    return;
            }
            throw new Exception( "Invalid title id: " + titleID );
        }

        static void ValidateTitleIDPC( string titleID )
        {
        }


        private static TitleID GetFirstTitleIDFromConsoleAndVersion( ConsoleServer.ConsoleType console, int version )
        {
            TitleID [] list = null;

            switch ( console )
            {
                case ConsoleServer.ConsoleType.X1:
                    list = _xb1TitleIDs;
                    break;
                case ConsoleServer.ConsoleType.PS4:
                    list = _ps4TitleIDs;
                    break;
                case ConsoleServer.ConsoleType.WIIU:
                    list = _wiiUTitleIDs;
                    break;
                case ConsoleServer.ConsoleType.PC:
                    list = _pcTitleIDs;
                    break;
            }
            WSManagerScript.Assert( list != null );
            foreach ( var knownTitleID in list )
            {
                if ( knownTitleID._version == version )
                    return knownTitleID;
            }
            return null;
        }
    }
}
