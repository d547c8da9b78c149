/*
 * Posts one PNG image as multipart form data while the manager reports Connected, choosing the
 * request component by the connected console's type, and relays the request's result to the
 * caller. Only the latest caller callback is kept in a field, so the completion of any request
 * reaches whichever callback was passed last.
 */
using UnityEngine;
using LanmeRo.Network.SmartGlass;

namespace LanmeRo.Network
{
    public class UploadManager : MonoBehaviour
    {
        string _host;

        UploadRequest _request;
        UploadRequest.onFinishedDelegate _callback;

        public void Init(string host)
        {
            _host = host;
        }

        public void SendImage(byte[] imageData, string filePath, string uri, UploadRequest.onFinishedDelegate callback)
        {
            // Without a connection nothing is sent and the callback is never invoked, so callers
            // get no failure result.
            if (WSManagerScript.Instance.connectionState != WSManagerScript.ConnectionState.Connected)
            {
                Debug.LogError("Trying to send an image while not being connected!");
                return;
            }

            // Overwritten on each call; a second send before the first finishes makes both
            // completions report to the newer callback.
            _callback = callback;

            var formData = new WWWForm();
            formData.AddBinaryData("photo", imageData, filePath, "image/png");
            if (WSManagerScript.Instance.console.Type == Models.ConsoleServer.ConsoleType.PC)
            {
                // Each send adds a fresh request component to this GameObject; the PC path gets
                // the host from Init, the other path the file path.
                _request = gameObject.AddComponent<SGUploadRequest>();
                ((SGUploadRequest)_request).Init(_host, uri, formData);
            }
            else
            {
                _request = gameObject.AddComponent<WWWUploadRequest>();
                ((WWWUploadRequest)_request).Init(filePath, uri, formData);
            }
            // Subscribed before Post so a request that finishes at once still reaches
            // HandleFinishedRequest.
            _request.callback += HandleFinishedRequest;

            _request.Post();
        }

        void HandleFinishedRequest(bool success, string errorMessage, string postLocation)
        {
            if (success)
                Debug.Log("upload done");
            else
                Debug.Log("Error during upload: " + errorMessage);

            if (_callback != null)
                _callback(success, errorMessage, postLocation);
        }
    }
}
