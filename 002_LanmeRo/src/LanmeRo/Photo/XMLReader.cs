using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LanmeRo.Photo
{
    /// <summary>
    /// Reads the props list, PropsList.xml, that ships beside the app.
    /// </summary>
    public static class XMLReader
    {
        /// <summary>
        /// Maps each prop's Resources path to its vignette's, in the file's order; the first prop
        /// is the one that hides the overlay.
        /// </summary>
        public static Dictionary<string, string> ReadPropsList()
        {
            var propsList = new Dictionary<string, string>();

            var document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PropsList.xml"));

            foreach (XmlElement prop in document.DocumentElement.GetElementsByTagName("prop"))
            {
                propsList.Add(prop.GetAttribute("path"), prop.GetAttribute("vignette"));
            }

            return propsList;
        }
    }
}
