/*
 * Describes one console: its name, platform type, connection details and the validate-button label
 * each platform uses.
 */
using System;
using System.Collections.Generic;

namespace LanmeRo.Models
{
    public class ConsoleServer
    {
        public enum ConsoleType
        {
            X1,
            PS4,
            WIIU,
            PC,
        }

        /// <summary>
        /// The label of each console's validate button, put in "[var:VALIDATE]" of the wizard texts.
        /// </summary>
        public static readonly Dictionary<ConsoleType, string> ValidateButton = new Dictionary<ConsoleType, string>
        {
            { ConsoleType.X1, "A" },
            { ConsoleType.PS4, "X" },
            { ConsoleType.WIIU, "A" },
            { ConsoleType.PC, "Enter" },
        };

        public string Name;
        /// <summary>
        /// Port is held as a string defaulting to "8080"; an unset Type defaults to X1, the first
        /// enum member.
        /// </summary>
        public string Port = "8080";
        public ConsoleType Type;
        public string TitleID;
        public string IP;
        public string Protocol;

        public override string ToString()
        {
            // Enum members print by name and null strings as empty, so Name "Den", Type PS4 and IP
            // "host" give "Den (PS4@host)".
            return Name + " (" + Type + "@" + IP + ")";
        }
    }
}
