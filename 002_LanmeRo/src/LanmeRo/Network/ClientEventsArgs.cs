/*
 * Event argument classes that carry what a connection reports to its listeners. They hold a close
 * code and reason, a text or parsed JSON message, or an error message with its exception. Each is
 * built only inside the assembly, and its values are fixed once it is constructed.
 */
using System;

using LightJSON;

namespace LanmeRo.Network
{
    public class CloseEventArgs : EventArgs
    {
        /// <summary>
        /// ClientBinary passes 1006 here when a session ends without a close code.
        /// </summary>
        internal CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; private set; }
        public string Reason { get; private set; }
    }

    public class StringMessageEventArgs : EventArgs
    {
        internal StringMessageEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }
    }

    public class JSONMessageEventArgs : EventArgs
    {
        internal JSONMessageEventArgs(JSON data)
        {
            Data = data;
        }

        public JSON Data { get; private set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            _exception = exception;
        }

        public string Message { get; private set; }
        private Exception _exception;

        public Exception Exception
        {
            get
            {
                return _exception;
            }
        }
    }
}
