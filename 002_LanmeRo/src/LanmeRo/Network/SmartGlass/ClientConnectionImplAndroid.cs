/*
 * An Android transport that wraps a Java connection object through Unity's JNI bridge. open
 * creates the Java connection for the host and opens it with ApplicationContext's Java context
 * object. That context must therefore be initialized, and its Impl must be the Android class or
 * the cast throws. A null _connection means closed: every other call checks isClosed and does
 * nothing or returns null. The receive methods fetch Java arrays and convert them to managed
 * arrays, and they return null when there is nothing to read.
 */
using UnityEngine;
using AOT;

namespace LanmeRo.Network.SmartGlass
{
    public class ClientConnectionImplAndroid : ClientConnectionImpl
    {
        /// <summary>
        /// This is set in open and cleared in close, and null is the closed state.
        /// </summary>
        AndroidJavaObject _connection = null;

        /// <summary>
        /// The host is kept only for log messages.
        /// </summary>
        string _hostIp;

        public bool open(string hostIp)
        {
            Debug.Log("Smartglass.ClientConnectionImplAndroid: Opening connection on host: " + hostIp);
            _hostIp = hostIp;
            _connection = new AndroidJavaObject("com.valdemex.jd.phonescoring.smartglass.Connection", hostIp);
            ApplicationContextImplAndroid contextImpl = (ApplicationContextImplAndroid)ApplicationContext.Instance.Impl;
            // The Java open receives the Android application context and reports success as a
            // boolean.
            bool result = _connection.Call<bool>("open", contextImpl.AppContextAndroid);
            Debug.Log("Smartglass.ClientConnectionImplAndroid: Connection to host: " + hostIp + " returned: " + result);
            // A failed open is closed at once, so isClosed reports it.
            if (!result)
                close();
            return result;
        }

        public void close()
        {
            if (isClosed())
                return;
            Debug.Log("Smartglass.ClientConnectionImplAndroid: Calling close on " + _hostIp);
            // After the Java close, Dispose releases the JNI reference. Setting the field to null
            // makes later calls no-ops, and a second close returns early.
            _connection.Call("close");
            _connection.Dispose();
            _connection = null;
        }

        public bool isClosed()
        {
            return _connection == null;
        }

        public void openAuxStream()
        {
            if (!isClosed())
            {
                _connection.Call("openAuxStream");
            }
        }

        public void closeAuxStream()
        {
            if (!isClosed())
            {
                _connection.Call("closeAuxStream");
            }
        }

        public void sendViaAuxStream(string data)
        {
            if (!isClosed())
            {
                _connection.Call("sendAuxStringMessage", data);
            }
        }

        public void sendViaAuxStream(byte[] data)
        {
            if (!isClosed())
            {
                // The byte array is wrapped the same way, so it is passed as one argument.
                _connection.Call("sendAuxBinaryMessage", new object[] { data });
            }
        }

        public void sendControlMessages(string[] messages)
        {
            // Empty batches are skipped, so ClientConnection's flush on each update makes no Java
            // call when nothing is queued.
            if (messages.Length > 0 && !isClosed())
            {
                // The array is wrapped in object[] so it goes as one argument. A bare string[]
                // would bind as the params array itself and pass each string as its own argument.
                _connection.Call("sendControlMessages", new object[] { messages });
            }
        }

        public string[] receiveControlMessages()
        {
            if (!isClosed())
            {
                AndroidJavaObject javaArray = _connection.Call<AndroidJavaObject>("getControlMessages");
                if (javaArray != null)
                {
                    // A zero raw reference means the Java side returned null.
                    if (javaArray.GetRawObject() != System.IntPtr.Zero)
                    {
                        // The Java String array is converted to a managed string[], and then the
                        // JNI reference is released.
                        string[] arr = AndroidJNIHelper.ConvertFromJNIArray<string[]>(javaArray.GetRawObject());
                        javaArray.Dispose();
                        return arr;
                    }
                }
            }
            return null;
        }

        public string[] receiveAuxStringMessages()
        {
            if (!isClosed())
            {
                AndroidJavaObject javaArray = _connection.Call<AndroidJavaObject>("getAuxStringMessages");
                if (javaArray != null)
                {
                    if (javaArray.GetRawObject() != System.IntPtr.Zero)
                    {
                        string[] arr = AndroidJNIHelper.ConvertFromJNIArray<string[]>(javaArray.GetRawObject());
                        javaArray.Dispose();
                        return arr;
                    }
                }
            }
            return null;
        }

        public byte[] receiveAuxBinaryMessage()
        {
            if (!isClosed())
            {
                // Each call yields one binary message, and ClientConnection keeps calling until it
                // gets null.
                AndroidJavaObject javaArray = _connection.Call<AndroidJavaObject>("getAuxBinaryMessage");
                if (javaArray != null)
                {
                    if (javaArray.GetRawObject() != System.IntPtr.Zero)
                    {
                        byte[] arr = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(javaArray.GetRawObject());
                        javaArray.Dispose();
                        // An empty array is treated as no message. Returning null also ends
                        // ClientConnection's drain loop.
                        if (arr != null && arr.Length > 0)
                        {
                            return arr;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Nothing is done per frame here, because data is pulled by the receive methods.
        /// </summary>
        public void Update()
        {
        }
    }
}
