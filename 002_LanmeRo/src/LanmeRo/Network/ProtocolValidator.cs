namespace LanmeRo.Network
{
    public class ProtocolValidator
    {
        public static string WS_PROTOCOL_ROOT = "phonescoring.jd.valdemex.com";
        public static string WS_PROTOCOL_PREFIX = "v";
        public static string WS_PROTOCOL_SUFFIX = "." + WS_PROTOCOL_ROOT;
        public static int WS_PROTOCOL_VERSION = 1;
        /// <summary>
        /// Evaluated at type load in declaration order, so it depends on the fields above it being
        /// set first: "v1.phonescoring.jd.valdemex.com".
        /// </summary>
        public static string WS_PROTOCOL_FULL = WS_PROTOCOL_PREFIX
                                                + WS_PROTOCOL_VERSION.ToString()
                                                + WS_PROTOCOL_SUFFIX;

        /// <summary>
        /// Throws unless the console announces this app's protocol, WS_PROTOCOL_FULL.
        /// </summary>
        public static void ValidateProtocol( string protocol )
        {
            if( protocol != WS_PROTOCOL_FULL )
            {
                throw new System.Exception( "Invalid protocol: " + protocol );
            }
        }

        /// <summary>
        /// Throws if the protocol has no dot or the text between the prefix and the first dot is
        /// not an integer.
        /// </summary>
        public static int ExtractVersion( string protocol )
        {
            string jdVer = ExtractVersionString( protocol );
            int version = int.Parse( jdVer );

            return version;
        }

        private static string ExtractVersionString( string protocol )
        {
            int dotIndex = protocol.IndexOf( '.' );
            // Takes the text between the prefix and the first dot, e.g. "v1.phonescoring..." gives
            // "1".
            string jdVer = protocol.Substring( ( ProtocolValidator.WS_PROTOCOL_PREFIX.Length ), dotIndex - ProtocolValidator.WS_PROTOCOL_PREFIX.Length );

            return jdVer;
        }
    }
}
