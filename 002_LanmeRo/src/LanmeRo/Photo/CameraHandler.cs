using UnityEngine;
using UnityEngine.UI;


namespace LanmeRo.Photo
{
    /// <summary>
    /// Objet qui gere la camera. Gere le WebCamTexture de Unity.
    /// </summary>
    public class CameraHandler
    {
        private WebCamTexture _myCamTexture = null;

        /// <summary>
        /// Shared by every instance, so each new handler starts from the same device index.
        /// </summary>
        private static int _backCamDeviceId = 0;
        private int _idDevices;

        public bool CameraEnable
        {
            get;
            private set;
        }

        public CameraHandler()
        {
            _idDevices = _backCamDeviceId;
        }

        /// <summary>
        /// initialize the camera and launch it.
        /// </summary>
        /// <returns>true if it's initialize </returns>
        public bool Init()
        {
            bool lBoolRetour = false;

            // False when the device list has no entry at the current index, for example an empty
            // list; Init then returns false and creates no texture.
            CameraEnable = WebCamTexture.devices.Length > _idDevices;
            if (CameraEnable)
            {
                // The requested size is cut to whole pixels from PhotoManager's resolution, and 60
                // fps is requested; the device may deliver a different size.
                _myCamTexture = new WebCamTexture(WebCamTexture.devices[_idDevices].name, (int)PhotoManager.Instance.ResolutionPhoto.x, (int)PhotoManager.Instance.ResolutionPhoto.y, 60);
                if (_myCamTexture != null)
                {
                    _myCamTexture.Play();
                    lBoolRetour = true;
                }
                else
                {
                    Debug.LogError("[PhotoScreen::InitCam()] No WebCamTexture.");
                }
            }

            return lBoolRetour;
        }

        /// <summary>
        /// set the texture of the camera in the RawImage
        /// </summary>
        /// <param name="raw">The rawImage in wich the camera will be draw.</param>
        public void SetTexture(RawImage raw)
        {
            raw.texture = _myCamTexture;
        }

        /// <summary>
        /// ask if the camera is Front facing
        /// </summary>
        /// <returns>true if the camera is front facing</returns>
        public bool IsFrontFacing()
        {
            // Gives false without reading the device list when no camera was enabled, so a bad
            // index is never used here.
            return (CameraEnable) ? WebCamTexture.devices[_idDevices].isFrontFacing : CameraEnable;
        }

        /// <summary>
        /// Return the camera rotation
        /// </summary>
        /// <returns></returns>
        public float GetRotationCamera()
        {
            // A mirrored feed flips the sign, so an angle of 90 is returned as -90.
            return _myCamTexture.videoVerticallyMirrored ? -_myCamTexture.videoRotationAngle : _myCamTexture.videoRotationAngle;
        }

        /// <summary>
        /// Return the aspect ratio of the camera with : OutPut =  (Width/Height)
        /// </summary>
        /// <returns></returns>
        public float GetRatioCamera()
        {
            // Height stays 0 until the first frame arrives, so 0 is returned instead of dividing.
            // Example: 1280x720 gives 1.777.
            if (_myCamTexture.height != 0)
            {
                return (float)_myCamTexture.width / (float)_myCamTexture.height;
            }
            return 0;
        }

        /// <summary>
        /// Ask if it's the camera is initialise
        /// </summary>
        /// <returns></returns>
        public bool IsInitialize()
        {
            if (_myCamTexture != null)
            {
                // A texture that exists is not enough; readiness is judged by the height it
                // reports.
                return _myCamTexture.height > 16;
            }
            else
            {
                return false;
            }
        }

        public void Pause()
        {
            if (_myCamTexture != null)
            {
                _myCamTexture.Pause();
            }
        }

        public void Stop()
        {
            if (_myCamTexture != null)
            {
                _myCamTexture.Stop();
            }
        }

        public void Play()
        {
            if (_myCamTexture != null)
            {
                _myCamTexture.Play();
            }
        }

        /// <summary>
        /// Change the camera.
        /// </summary>
        /// <returns>true if the camera changed</returns>
        public bool ChangeCam()
        {
            // With one device or none, the index and the texture are left as they are.
            if (WebCamTexture.devices.Length > 1)
            {
                // Wraps round the list: with 3 devices, index 2 goes back to 0.
                _idDevices = (_idDevices + 1) % WebCamTexture.devices.Length;
                // The texture is stopped and then destroyed, and none is made for the new index;
                // Init must run again before the camera is used.
                Stop();
                UnityEngine.Object.Destroy(_myCamTexture);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
