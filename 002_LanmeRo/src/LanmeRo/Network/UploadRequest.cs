using UnityEngine;

namespace LanmeRo.Network
{
    public abstract class UploadRequest : MonoBehaviour
    {
        protected string _uri;
        protected WWWForm _formData;
        protected string errorMessage;

        public delegate void onFinishedDelegate(bool success, string errorMessage, string postLocation);
        public onFinishedDelegate callback;

        public void Init(string uri, WWWForm formData)
        {
            _formData = formData;
#if UNITY_IOS
			_uri = uri.Replace(".com/", ".com/rest/");
#else
            _uri = uri;
#endif
        }

        public abstract void Post();
    }
}
