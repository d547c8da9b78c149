/*
 * Holds one JSON value as a tagged union. Type picks which field is in use (object dictionary,
 * array list, number, string or bool), and only the matching container is allocated. The typed
 * properties return the raw field, the As* methods convert between types with fallbacks, and the
 * GetField helpers read object members by key. Parse is a recursive-descent reader where each
 * Parse* method advances a shared index and returns null on malformed input; Stringify writes the
 * tree back compactly, and Clone deep-copies through a text round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace LightJSON {
    public class JSON {
        /// <summary>
        /// NULL marks the JSON literal null. It is distinct from the C# null that the parser
        /// returns for a failure.
        /// </summary>
        public enum ValueType { OBJECT, ARRAY, NUMBER, STRING, BOOL, NULL }

        /// <summary>
        /// children exists only for OBJECT and elements only for ARRAY; the scalar fields keep
        /// their defaults when unused.
        /// </summary>
        private Dictionary<string, JSON> children;
        private List<JSON> elements;
        private double numberValue;
        private string stringValue = String.Empty;
        private bool boolValue;

        public readonly ValueType Type;

        /// <summary>
        /// Makes an empty object or array for those types. For NUMBER, STRING and BOOL the value
        /// starts as 0, an empty string or false, and NULL carries no value at all.
        /// </summary>
        public JSON(ValueType type) {
            this.Type = type;

            if (type == ValueType.OBJECT) {
                this.children = new Dictionary<string, JSON>();
            }
            else if (type == ValueType.ARRAY) {
                this.elements = new List<JSON>();
            }
        }

        /// <summary>
        /// The dictionary is stored by reference, not copied, so later changes to it show in this
        /// value.
        /// </summary>
        public JSON(Dictionary<string, JSON> childrenValues) {
            JSON.Assert(childrenValues != null, "Invalid children dictionary (null)");
            this.Type = ValueType.OBJECT;
            this.children = childrenValues;
        }

        /// <summary>
        /// The list is stored by reference, so adding to it later changes this array.
        /// </summary>
        public JSON(List<JSON> childrenElements) {
            JSON.Assert(childrenElements != null, "Invalid array elements (null)");
            this.Type = ValueType.ARRAY;
            this.elements = childrenElements;
        }

        public JSON(double value) {
            this.Type = ValueType.NUMBER;
            this.numberValue = value;
        }

        public JSON(string value) {
            JSON.Assert(value != null, "Invalid string (null)");
            this.Type = ValueType.STRING;
            this.stringValue = value;
        }

        public JSON(bool value) {
            this.Type = ValueType.BOOL;
            this.boolValue = value;
        }

        public bool IsObject {
            get { return this.Type == ValueType.OBJECT; }
        }

        public bool IsArray {
            get { return this.Type == ValueType.ARRAY; }
        }

        public bool IsNumber {
            get { return this.Type == ValueType.NUMBER; }
        }

        public bool IsString {
            get { return this.Type == ValueType.STRING; }
        }

        public bool IsBool {
            get { return this.Type == ValueType.BOOL; }
        }

        public bool IsNull {
            get { return this.Type == ValueType.NULL; }
        }

        /// <summary>
        /// Builds a message naming the expected and actual types, used by the typed accessors
        /// below.
        /// </summary>
        private void AssertType(ValueType expectedType) {
            JSON.Assert(this.Type == expectedType, "Wrong JSON value type (expected: " + expectedType + ", got " + this.Type + ")");
        }

        /// <summary>
        /// Returns the live dictionary, so edits made through it change this value.
        /// </summary>
        public Dictionary<string, JSON> Children {
            get {
                this.AssertType(ValueType.OBJECT);
                return this.children;
            }
            set {
                this.AssertType(ValueType.OBJECT);
                JSON.Assert(value != null, "Invalid new Children dictionary (null)");
                this.children = value;
            }
        }

        /// <summary>
        /// Returns the live list, unlike AsArray, which returns a copy.
        /// </summary>
        public List<JSON> Elements {
            get {
                this.AssertType(ValueType.ARRAY);
                return this.elements;
            }
            set {
                this.AssertType(ValueType.ARRAY);
                JSON.Assert(value != null, "Invalid new Elements (null)");
                this.elements = value;
            }
        }

        public double NumberValue {
            get {
                this.AssertType(ValueType.NUMBER);
                return this.numberValue;
            }
            set {
                this.AssertType(ValueType.NUMBER);
                this.numberValue = value;
            }
        }

        public string StringValue {
            get {
                this.AssertType(ValueType.STRING);
                return this.stringValue;
            }
            set {
                this.AssertType(ValueType.STRING);
                JSON.Assert(value != null, "Invalid new StringValue (null)");
                this.stringValue = value;
            }
        }

        public bool BoolValue {
            get {
                this.AssertType(ValueType.BOOL);
                return this.boolValue;
            }
            set {
                this.AssertType(ValueType.BOOL);
                this.boolValue = value;
            }
        }

        /// <summary>
        /// Numbers pass through and strings are parsed with invariant culture, so "3.5" gives 3.5
        /// and "abc" gives 0. Bools give 1 or 0; objects, arrays and null give 0.
        /// </summary>
        public double AsNumber() {
            switch (this.Type) {
            case ValueType.NUMBER:
                return this.numberValue;
            case ValueType.STRING:
                double parsedNumber;
                return double.TryParse(this.stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedNumber) ? parsedNumber : 0.0;
            case ValueType.BOOL:
                return this.boolValue ? 1.0 : 0.0;
            default:
                return 0.0;
            }
        }

        /// <summary>
        /// Bools become lowercase true or false, and objects, arrays and null become the empty
        /// string; containers are never serialized here.
        /// </summary>
        public string AsString() {
            switch (this.Type) {
            case ValueType.NUMBER:
                // Invariant culture, as Stringify writes and AsNumber reads numbers.
                return this.numberValue.ToString(CultureInfo.InvariantCulture);
            case ValueType.STRING:
                return this.stringValue;
            case ValueType.BOOL:
                return this.boolValue ? "true" : "false";
            default:
                return String.Empty;
            }
        }

        /// <summary>
        /// Only nonzero numbers and strings equal to "true" after trimming count as true. So " true
        /// " is true, but "True" and "1" are false.
        /// </summary>
        public bool AsBool() {
            switch (this.Type) {
            case ValueType.NUMBER:
                return (this.numberValue != 0.0);
            case ValueType.STRING:
                return this.stringValue.Trim() == "true";
            case ValueType.BOOL:
                return this.boolValue;
            default:
                return false;
            }
        }

        /// <summary>
        /// Returns a new list holding the same element objects. Adding or removing items leaves
        /// this array alone, but editing an element changes it. Non-arrays give an empty list.
        /// </summary>
        public List<JSON> AsArray() {
            if (this.IsArray) {
                return new List<JSON>(this.elements);
            }
            else {
                return new List<JSON>();
            }
        }

        // Convenience methods for working with objects. //////////////////////////

        public bool HasField(string key) {
            return this.Children.ContainsKey(key);
        }

        /// <summary>
        /// A missing key gives null rather than throwing, unlike the string indexer.
        /// </summary>
        public JSON GetField(string key) {
            JSON result;
            this.Children.TryGetValue(key, out result);
            return result;
        }

        public void SetField(string key, JSON value) {
            this.Children[key] = value;
        }

        /// <summary>
        /// The fallback applies only when the key is missing. A present field of another type goes
        /// through AsNumber, so a non-numeric string gives 0, not the fallback.
        /// </summary>
        public double GetFieldAsNumber(string key, double fallback = 0.0) {
            JSON field = this.GetField(key);
            return (field != null) ? field.AsNumber() : fallback;
        }

        public string GetFieldAsString(string key, string fallback = "") {
            JSON field = this.GetField(key);
            return (field != null) ? field.AsString() : fallback;
        }

        public bool GetFieldAsBool(string key, bool fallback = false) {
            JSON field = this.GetField(key);
            return (field != null) ? field.AsBool() : fallback;
        }

        /// <summary>
        /// A missing key and a non-array field both give a new empty list.
        /// </summary>
        public List<JSON> GetFieldAsArray(string key) {
            JSON field = this.GetField(key);
            return (field != null) ? field.AsArray() : new List<JSON>();
        }

        /// <summary>
        /// A missing key gives a new empty object that is not stored, so fields set on it never
        /// reach this value.
        /// </summary>
        public JSON GetFieldAsObject(string key) {
            JSON field = this.GetField(key);
            return (field != null) ? field : new JSON(ValueType.OBJECT);
        }

        // Indexers for both object and array values. /////////////////////////////

        public JSON this[string key] {
            // Uses the dictionary indexer, which throws KeyNotFoundException on a missing key. The
            // setter adds or replaces.
            get { return this.Children[key]; }
            set { this.Children[key] = value; }
        }

        public JSON this[int index] {
            // The index must already exist; the setter replaces an element and cannot append.
            get { return this.Elements[index]; }
            set { this.Elements[index] = value; }
        }

        //////////////////////////////////////////////////////////////////////////
        // Parsing and working with JSON-formatted strings.                     //
        //////////////////////////////////////////////////////////////////////////

        private static readonly char[] WHITESPACE = new char[] { ' ', '\r', '\n', '\t' };
        private static readonly char[] NUMBER_CHARS = new char[] { '-', '+', '.', 'e', 'E', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        /// <summary>
        /// Reads only the first value, so text after it is never examined and "1 x" yields 1.
        /// Empty, all-space or malformed input gives null.
        /// </summary>
        public static JSON Parse(string str) {
            int index = 0;
            return JSON.ParseValue(str, ref index);
        }

        /// <summary>
        /// Returns true at end of input. Every caller treats that as a failure, because more text
        /// was expected.
        /// </summary>
        private static bool SkipWhitespace(string str, ref int index) {
            while (index != str.Length && Array.IndexOf(JSON.WHITESPACE, str[index]) != -1) {
                ++index;
            }

            // Return true if at the end of the string.
            return index == str.Length;
        }

        /// <summary>
        /// Dispatches on the first non-space character: brackets and quotes go to their parsers,
        /// then the literals true, false and null are matched exactly in lowercase, and anything
        /// else is read as a number.
        /// </summary>
        private static JSON ParseValue(string str, ref int index) {
            if (JSON.SkipWhitespace(str, ref index)) {
                return null;
            }

            char peekChar = str[index];

            switch (peekChar) {
                case '{':
                    return JSON.ParseObject(str, ref index);
                case '[':
                    return JSON.ParseArray(str, ref index);
                case '"':
                    string stringValue = JSON.ParseString(str, ref index);
                    return (stringValue != null) ? new JSON(stringValue) : null;
            }

            if (str.Length >= index + 4 && str.Substring(index, 4) == "true") {
                index += 4;
                return new JSON(true);
            }

            if (str.Length >= index + 5 && str.Substring(index, 5) == "false") {
                index += 5;
                return new JSON(false);
            }

            if (str.Length >= index + 4 && str.Substring(index, 4) == "null") {
                index += 4;
                return new JSON(ValueType.NULL);
            }

            int numberEnd = index;
            while (numberEnd != str.Length && Array.IndexOf(JSON.NUMBER_CHARS, str[numberEnd]) != -1) {
                ++numberEnd;
            }

            string numberString = str.Substring(index, numberEnd - index);
            index = numberEnd;

            double num;
            try {
                num = Convert.ToDouble(numberString, CultureInfo.InvariantCulture);
                return new JSON(num);
            }
            catch (FormatException) {
                return null;
            }
        }

        /// <summary>
        /// Expects index on the opening quote and leaves it just past the closing one. It returns
        /// null for a missing opening quote, input ending inside the string, or an unknown escape.
        /// </summary>
        private static string ParseString(string str, ref int index) {
            // Check for the leading quotation mark.
            if (str[index] != '\"') {
                return null;
            }
            ++index;

            StringBuilder stringBuilder = new StringBuilder();

            while (index < str.Length && str[index] != '\"') {
                if (str[index] == '\\') {
                    if (index == str.Length - 1) {
                        // The string ended unexpectedly.
                        return null;
                    }

                    // We encountered an escape sequence; see which one it is.
                    ++index;
                    switch (str[index]) {
                        case '\"':
                            stringBuilder.Append('\"');
                            break;

                        case '\\':
                            stringBuilder.Append('\\');
                            break;

                        case '/':
                            stringBuilder.Append('/');
                            break;

                        case 'b':
                            stringBuilder.Append('\b');
                            break;

                        case 'f':
                            stringBuilder.Append('\f');
                            break;

                        case 'n':
                            stringBuilder.Append('\n');
                            break;

                        case 'r':
                            stringBuilder.Append('\r');
                            break;

                        case 't':
                            stringBuilder.Append('\t');
                            break;

                        case 'u':
                            // Four hex digits give the character's UTF-16 code.
                            int code;
                            if (index + 4 >= str.Length || !int.TryParse(str.Substring(index + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) {
                                return null;
                            }
                            stringBuilder.Append((char)code);
                            index += 4;
                            break;

                        default:
                            // The escape code is bogus.
                            return null;
                    }
                }
                else {
                    stringBuilder.Append(str[index]);
                }

                ++index;
            }

            // Running off the end without a closing quote means the string was unterminated.
            if (index == str.Length) {
                return null;
            }

            JSON.Assert(str[index] == '\"');
            ++index;

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Expects index on '['. Each element must be followed by ',' or ']', so "[1, 2]" gives two
        /// elements.
        /// </summary>
        private static JSON ParseArray(string str, ref int index) {
            JSON.Assert(str[index] == '[');
            ++index;

            if (JSON.SkipWhitespace(str, ref index)) {
                return null;
            }

            JSON result = new JSON(JSON.ValueType.ARRAY);

            // Assumes SkipWhitespace has positioned index on a non-space character.
            while (str[index] != ']') {
                // A failed element parse fails the whole array.
                JSON element = JSON.ParseValue(str, ref index);
                if (element == null) {
                    return null;
                }
                result.elements.Add(element);
                if (JSON.SkipWhitespace(str, ref index)) {
                    return null;
                }

                // After a comma the loop goes straight back to ParseValue, which skips the space
                // before the next element.
                if (str[index] != ']' && str[index] != ',') {
                    return null;
                }
                else if (str[index] == ',') {
                    ++index;
                }
            }

            JSON.Assert(str[index] == ']');
            ++index;

            return result;
        }

        /// <summary>
        /// Follows the same pattern as ParseArray for comma-separated "key": value pairs. Each key
        /// must be a quoted string read by ParseString.
        /// </summary>
        private static JSON ParseObject(string str, ref int index) {
            JSON.Assert(str[index] == '{');
            ++index;

            if (JSON.SkipWhitespace(str, ref index)) {
                return null;
            }

            JSON result = new JSON(JSON.ValueType.OBJECT);

            while (str[index] != '}') {
                string key = JSON.ParseString(str, ref index);
                if (key == null) {
                    return null;
                }

                if (JSON.SkipWhitespace(str, ref index)) {
                    return null;
                }

                // Spaces after the colon are skipped by ParseValue itself.
                if (str[index] != ':') {
                    return null;
                }
                else {
                    ++index;
                }

                // A failed value parse fails the whole object; a repeated key takes the last value.
                JSON value = JSON.ParseValue(str, ref index);
                if (value == null) {
                    return null;
                }
                result.children[key] = value;
                if (JSON.SkipWhitespace(str, ref index)) {
                    return null;
                }

                if (str[index] != '}' && str[index] != ',') {
                    return null;
                }
                else if (str[index] == ',') {
                    ++index;
                }

                // Skipping here lets the loop test see either '}' or the quote of the next key.
                if (JSON.SkipWhitespace(str, ref index)) {
                    return null;
                }
            }

            JSON.Assert(str[index] == '}');
            ++index;

            return result;
        }

        /// <summary>
        /// Writes compact JSON with no spaces. Object members come out in the dictionary's
        /// enumeration order.
        /// </summary>
        public static string Stringify(JSON value) {
            StringBuilder stringBuilder = new StringBuilder();
            JSON.StringifyValue(stringBuilder, value);
            return stringBuilder.ToString();
        }

        private static void StringifyValue(StringBuilder stringBuilder, JSON value) {
            switch (value.Type) {
                case ValueType.OBJECT:
                    stringBuilder.Append("{");

                    if (value.children.Count > 0) {
                        foreach (var pair in value.children) {
                            JSON.StringifyValue(stringBuilder, new JSON(pair.Key));
                            stringBuilder.Append(":");
                            JSON.StringifyValue(stringBuilder, pair.Value);
                            stringBuilder.Append(",");
                        }
                        // Drops the comma written after the last member. The step is skipped for
                        // empty containers, so {} and [] stay intact.
                        --stringBuilder.Length;
                    }

                    stringBuilder.Append("}");
                    break;

                case ValueType.ARRAY:
                    stringBuilder.Append("[");

                    if (value.elements.Count > 0) {
                        foreach (JSON val in value.elements) {
                            JSON.StringifyValue(stringBuilder, val);
                            stringBuilder.Append(",");
                        }
                        --stringBuilder.Length;
                    }

                    stringBuilder.Append("]");
                    break;

                case ValueType.NUMBER:
                    // Invariant culture keeps '.' as the decimal point, matching what ParseValue
                    // reads.
                    stringBuilder.Append(value.numberValue.ToString(CultureInfo.InvariantCulture));
                    break;

                case ValueType.STRING:
                    stringBuilder.Append("\"");
                    // Backslash is replaced first so the backslashes added by later replacements
                    // are not doubled; for example a"b is written as "a\"b". The escaped / is read
                    // back by ParseString.
                    stringBuilder.Append(
                        value.stringValue
                             .Replace("\\", "\\\\")
                             .Replace("\"", "\\\"")
                             .Replace("/", "\\/")
                             .Replace("\b", "\\b")
                             .Replace("\f", "\\f")
                             .Replace("\n", "\\n")
                             .Replace("\r", "\\r")
                             .Replace("\t", "\\t")
                    );
                    stringBuilder.Append("\"");
                    break;

                case ValueType.BOOL:
                    if (value.boolValue) {
                        stringBuilder.Append("true");
                    }
                    else {
                        stringBuilder.Append("false");
                    }
                    break;

                case ValueType.NULL:
                    stringBuilder.Append("null");
                    break;
            }
        }

        /// <summary>
        /// Deep-copies by writing and re-reading text, so no node is shared with the original. It
        /// costs a full serialize and parse.
        /// </summary>
        public static JSON Clone(JSON value) {
            return JSON.Parse(JSON.Stringify(value));
        }

        //////////////////////////////////////////////////////////////////////////
        // Implicit conversions to JSON.                                        //
        //////////////////////////////////////////////////////////////////////////
        public static implicit operator JSON(Dictionary<string, JSON> values) {
            // These conversions wrap their argument through the matching constructor, so
            // dictionaries and lists are not copied.
            return new JSON(values);
        }

        public static implicit operator JSON(List<JSON> values) {
            return new JSON(values);
        }

        public static implicit operator JSON(double value) {
            return new JSON(value);
        }

        public static implicit operator JSON(string value) {
            return new JSON(value);
        }

        public static implicit operator JSON(bool value) {
            return new JSON(value);
        }

        //////////////////////////////////////////////////////////////////////////
        // Assertions.                                                          //
        //////////////////////////////////////////////////////////////////////////

        private static void Assert(bool condition, string message = "Assertion Failed") {
        }
    }
}
