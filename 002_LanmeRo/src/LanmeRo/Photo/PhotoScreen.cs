/*
 * Drives a camera photo screen: a live camera feed in CamContainer with a prop image laid over it
 * in PropsContainer, which the user picks from a thumbnail carousel and can drag, zoom and rotate.
 * Start prepares the save folders and reads the props list. It then builds the carousel, starts
 * the camera and loads the first prop. Gesture code is expected to call SetMoveType before
 * ApplyDragSpecificBehaviour, InitZoomPhase before ZoomProp and InitRotate before Rotate.
 * TakePhoto freezes the feed and shows the validation UI; ValidPhoto hides the overlays, captures
 * the screen and hands the file to PhotoManager.ProcessPhoto on a worker thread, while CancelPhoto
 * returns to the live view. Only the selected prop's texture is kept loaded, in propsLoaded.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using LanmeRo.Graphics;
using LanmeRo.Audio;
using LanmeRo.Network;
using System.Linq;
using LanmeRo.Localization;

namespace LanmeRo.Photo
{
    public class PhotoScreen : MonoBehaviour
    {
        /// <summary>
        /// These static delegates are shared by every PhotoScreen, and each is null-checked before
        /// it is invoked, so raising one with no subscriber does nothing.
        /// </summary>
        public delegate void ClosePhotoHandler();
        public static ClosePhotoHandler OnClosePhotoScreen;

        public delegate void OpenGalleryHandler();
        public static OpenGalleryHandler OnOpenGalleryScreen;

        public delegate void TakePhotoHandler();
        public static TakePhotoHandler OnTakePhoto;

        [SerializeField] public RawImage CamContainer;
        [SerializeField] public RawImage PropsContainer;
        
        [SerializeField] public GameObject ValidationUI;
        [SerializeField] public GameObject PhotoScreenUI;
        [SerializeField] public GameObject WatermarkLogo;
        [SerializeField] public GameObject CarouselProps;
        [SerializeField] public GameObject PropsScalerShadow;
        [SerializeField] public GameObject SwitchCamBtn;
        [SerializeField] public GameObject SendDebugBtn;
        [SerializeField] public Text ValidationText;

        [SerializeField] public GameObject BlackSolid;
        [SerializeField] public GameObject FlashSolid;
        [SerializeField] UnityEngine.Animator BlackSolidAnimator;
        [SerializeField] UnityEngine.Animator GalleryButtonAnimator;

        /// <summary>
        /// These bound the prop's resulting localScale.x, not the zoom factor passed to ZoomProp.
        /// </summary>
        [SerializeField] public float minZoomFactor = 0.9f;
        [SerializeField] public float maxZoomFactor = 1.6f;

        protected enum MoveType
        {
            MoveOnTop,
            MoveOnVignette,
            MoveNone
        }
        /// <summary>
        /// Set by SetMoveType when a drag begins; only MoveOnTop lets ApplyDragSpecificBehaviour
        /// move the prop.
        /// </summary>
        MoveType moveType = MoveType.MoveNone;

        /// <summary>
        /// Pairs the prop RawImage with the scale that ZoomProp multiplies, so a zoom level is
        /// always applied relative to BaseScale rather than compounding on the current scale.
        /// </summary>
        public class ScalableRawImage
        {
            public ScalableRawImage(Vector3 baseScale, RawImage container)
            {
                BaseScale = baseScale;
                Container = container;
            }

            public Vector3 BaseScale { get; set; }
            public RawImage Container { get; set; }
        }

        CameraHandler _cameraHandler;
        /// <summary>
        /// Tracks whether CamContainer's sizeDelta currently has its width and height exchanged;
        /// InitCam keeps it true exactly while the active camera is not front-facing.
        /// </summary>
        private bool _camContainerSwapped;
        private DeviceOrientation currentPhotoOrientation;
        ScalableRawImage _container;
        /// <summary>
        /// Textures loaded from Resources, keyed by prop index; LoadPropsNeeded empties it before
        /// loading, so it holds at most the current prop.
        /// </summary>
        Dictionary<int, Texture> propsLoaded = new Dictionary<int, Texture>();

        public Dictionary<string, string> propsPathList { get; private set; }
        [SerializeField] public GameObject VignetteContainer;
        /// <summary>
        /// Starts at 1 to match SelectChild(1) in Start. Index 0 stands for no prop, and AffectProp
        /// hides the container for it.
        /// </summary>
        private int CurrentId = 1;
        private int NbElemInCarousel;
        /// <summary>
        /// Carousel child whose VignetteFeedback is enabled; it is also reported to Statistics with
        /// each saved photo.
        /// </summary>
        protected int _currentIdChild;
        protected Quaternion _baseRotate;


        /// <summary>
        /// Read once at the end of Start, before SetWatermarkOrientation has resized the logo, and
        /// reused for both landscape and portrait layouts.
        /// </summary>
        private float watermarkPortraitHeight;

        void Awake()
        {
            // Static event subscription; OnDestroy removes it so a destroyed screen is no longer
            // called on thumbnail clicks.
            PropsCarousel.OnThumbnailClick += VignetteClick;
        }

        void Start()
        {
            // Must run first: it builds _container, which InitCam uses through ZoomProp.
            CheckAllPublicVar();

            // Create save folder if none exist
            if (!Directory.Exists(PhotoManager.Instance.PathSave))
            {
                Directory.CreateDirectory(PhotoManager.Instance.PathSave);
            }

            // Create save folder if none exist
            if (!Directory.Exists(PhotoManager.Instance.PathThumbnailSave))
            {
                Directory.CreateDirectory(PhotoManager.Instance.PathThumbnailSave);
            }

            // An empty .nomedia file tells Android's media scanner to skip the thumbnail folder;
            // the using block only closes the handle File.Create returns.
            var noMediaPath = Path.Combine(PhotoManager.Instance.PathThumbnailSave, ".nomedia");

            if (!File.Exists(noMediaPath))
            {
                using (File.Create(noMediaPath))
                {
                    
                }
            }

            // Read accepted props
            propsPathList = XMLReader.ReadPropsList();
            // Zero here makes LoadProp skip every load.
            NbElemInCarousel = propsPathList.Count;
            // Thumbnails are built from the values in dictionary order, while LoadProp loads the
            // key at the same position, so a thumbnail's sibling index selects the matching prop
            // as long as the carousel holds only these children.
            VignetteContainer.GetComponent<PropsCarousel>().InstantiateVignettes(propsPathList.Values.ToList());

            ValidationUI.SetActive(false);
            // The handler must exist before InitCam, and InitProps reads its facing to choose the
            // base zoom, so this order matters.
            InitHandlers();
            InitCam();
            InitProps();

            if(Debug.isDebugBuild)
                SendDebugBtn.SetActive (true);

            // Highlights thumbnail 1 to agree with the initial CurrentId.
            SelectChild(1);
            
            watermarkPortraitHeight = WatermarkLogo.GetComponent<RectTransform>().rect.height;
        }        

        public void ApplyDragSpecificBehaviour(Vector2 deltaPos)
        {
            if (moveType == MoveType.MoveOnTop)
            {
                // Adds the raw drag delta to the world position; drags that started over the
                // carousel leave the prop where it is.
                PropsContainer.transform.position += new Vector3(deltaPos.x, deltaPos.y, 0f);
            }
        }

        void OnDestroy()
        {
            // Stops the camera before the coroutines, including a WaitInitCam that may still be
            // polling it.
            _cameraHandler.Stop();
            StopAllCoroutines();
            PropsCarousel.OnThumbnailClick -= VignetteClick;
        }

        void InitHandlers()
        {
            _cameraHandler = new CameraHandler(); 
        }

        void InitProps()
        {
            if (PropsContainer != null)
            {
                ResetProps();
                LoadPropsNeeded();
                // Reset, load, then apply: AffectProp reads propsLoaded[CurrentId], which
                // LoadPropsNeeded has just filled.
                AffectProp(CurrentId);
            }
            else
                Debug.LogError("[PhotoScreen::InitProps()] No texture container.");
        }

        void InitCam()
        {
            if (_cameraHandler.Init())
            {
                // Applies the base zoom for the current camera's facing through ZoomProp, so the
                // min and max bounds can still reject it.
                ZoomProp(PhotoManager.Instance.GetBaseZoom(_cameraHandler.IsFrontFacing()));
                // Buttons stay disabled until WaitInitCam sees the camera ready and turns them
                // back on.
                SetInteractableButtons(false);
                StartCoroutine(WaitInitCam());

                // Example: the flag starts false; with the back camera (false == false) the size
                // is swapped and the flag becomes true, and a later InitCam on the same camera no
                // longer matches, so the swap is not repeated.
                if (_camContainerSwapped == _cameraHandler.IsFrontFacing ())
                {
                    CamContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(CamContainer.GetComponent<RectTransform>().sizeDelta.y, CamContainer.GetComponent<RectTransform>().sizeDelta.x);
                    _camContainerSwapped = !_camContainerSwapped;
                }
            }
            else
                Debug.Log("[PhotoScreen::InitCam()] No devices.");
            
            // With a single camera there is nothing to switch to.
            if(WebCamTexture.devices.Length == 1){
                SwitchCamBtn.SetActive(false);
            }
        }

        public void InitZoomPhase()
        {
            // Snapshot taken at the start of a pinch; later ZoomProp calls scale from it.
            _container.BaseScale = _container.Container.transform.localScale;
        }

        // Public to be use by the Slider
        public void ZoomProp(float zoomLvl)
        {
            Vector3 prevScale = _container.Container.transform.localScale;
            Vector3 newScale = _container.BaseScale * zoomLvl;
            
            // Example with BaseScale.x 1 and current x 1: zoomLvl 0.8 gives 0.8, below 0.9 and
            // shrinking, so it is rejected; from a current x of 0.85, a value of 0.88 is allowed
            // because it moves back toward the range. Only x is checked.
            if ((newScale.x < minZoomFactor && newScale.x < prevScale.x) || (newScale.x > maxZoomFactor && newScale.x > prevScale.x))
            {
                return;
            }
            _container.Container.transform.localScale = newScale;
        }

        public float GetCurrentPropZoom()
        {
            // Example: localScale.x 1.2 over BaseScale.x 0.8 returns 1.5.
            return _container.Container.transform.localScale.x / _container.BaseScale.x;
        }
        
        public void InitRotate()
        {
            // Rotate starts from this snapshot each time, so its angle is measured from the
            // rotation at the start of the gesture.
            _baseRotate = PropsContainer.transform.localRotation;
        }

        public void SetMoveType(Vector2 pos)
        {
            // The carousel's top edge is taken as its y position plus its rect height; touches
            // below it count as carousel drags.
            float branchesHeight = VignetteContainer.transform.position.y + VignetteContainer.GetComponent<RectTransform>().rect.height;
            moveType = pos.y < branchesHeight ? MoveType.MoveOnVignette : MoveType.MoveOnTop;
        }

        public void Rotate(float angle)
        {
            // Restoring the snapshot first makes the angle absolute for the gesture rather than
            // accumulating across calls.
            PropsContainer.transform.rotation = _baseRotate;
            PropsContainer.transform.Rotate(Vector3.forward, angle);
        }

        public void VignetteClick(int idVignette)
        {
            // Clicking the thumbnail already selected leaves the prop's position, scale and
            // rotation untouched.
            if (CurrentId == idVignette)
            {
                return;
            }

            SelectChild (idVignette);
            ResetProps();
            // CurrentId must change before LoadPropsNeeded, which loads whatever CurrentId names.
            CurrentId = idVignette;
            LoadPropsNeeded();
            AffectProp(idVignette);
        }

        public void TakePhoto()
        {
            // Stored now so the saved photo uses the orientation at shutter time, even if the
            // device turns during validation.
            currentPhotoOrientation = UnityEngine.Input.deviceOrientation;
            _cameraHandler.Pause ();
            
            BlackSolidAnimator.SetTrigger("Flash");
            
            PhotoScreenUI.SetActive (false);
            // The carousel is hidden by a CanvasGroup with zero alpha and no raycasts instead of
            // being deactivated.
            CarouselProps.GetComponent<CanvasGroup>().alpha = 0;
            CarouselProps.GetComponent<CanvasGroup>().blocksRaycasts = false;
            WatermarkLogo.SetActive(true);
            ValidationUI.SetActive (true);

            AudioManagerScript.Instance.Play(99);
            // The confirmation text depends on whether the web socket manager reports a connection
            // at this moment.
            if (WSManagerScript.Instance.connectionState == WSManagerScript.ConnectionState.Connected)
            {
                ValidationText.text = LocalizationManager.Instance.GetLocalizedString (13115);
            }
            else 
            {
                ValidationText.text = LocalizationManager.Instance.GetLocalizedString (13116);
            }
            
            if(OnTakePhoto != null)
            {
                OnTakePhoto.Invoke();
            }

        }

        public void ChangeCam()
        {
            // Nothing is re-initialised when the handler reports that no switch happened.
            if (_cameraHandler.ChangeCam())
            {
                InitCam();
                InitProps();

                bool isFront = _cameraHandler.IsFrontFacing();
                // These rotations are relative to the current rotation and are applied on every
                // switch; the sign follows the new facing, so switching to front and back again
                // undoes them.
                CamContainer.transform.Rotate (Vector3.forward, isFront ? 180f : -180f);
                CamContainer.transform.Rotate (Vector3.up, isFront ? 180f : -180f);
            }
        }

        public void Cancel()
        {
            if (OnClosePhotoScreen != null)
            {
                OnClosePhotoScreen();
                // Statistics are recorded only when some subscriber handled the close.
                Statistics.ClosePhotoboothSession(PhotoManager.Instance.GetPhotoNumberOnDisk());
            }
        }

        /// <summary>
        /// A appeler lorsqu'on quitte la Photobooth pour aller sur la galerie
        /// </summary>
        public void OpenGallery()
        {
            if (OnOpenGalleryScreen != null)
            {
                OnOpenGalleryScreen();
            }
        }
        
        public void ValidPhoto()
        {
            // Overlays are hidden before the capture so they do not show up in the saved
            // screenshot.
            ValidationUI.SetActive(false);
            PropsScalerShadow.SetActive(false);
            BlackSolid.SetActive(false);
            FlashSolid.SetActive(false);
            BlackSolidAnimator.enabled = false;

            StartCoroutine(TakeScreenShot(false));
        }

        public void ValidPhotoDebug()
        {
            ValidationUI.SetActive(false);
            PropsScalerShadow.SetActive(false);
            BlackSolid.SetActive(false);
            FlashSolid.SetActive(false);
            BlackSolidAnimator.enabled = false;

            // Same path as ValidPhoto, but PhotoManager receives debug = true.
            StartCoroutine(TakeScreenShot(true));
        }

        public void CancelPhoto ()
        {
            // Cancelling also drops any drag, zoom or rotation applied to the prop.
            ResetProps();
            PhotoScreenUI.SetActive (true);
            CarouselProps.GetComponent<CanvasGroup> ().alpha = 1;
            CarouselProps.GetComponent<CanvasGroup> ().blocksRaycasts = true;
            SetWatermarkOrientation(DeviceOrientation.Portrait);
            WatermarkLogo.SetActive(false);
            ValidationUI.SetActive (false);
            _cameraHandler.Play ();
        }

        IEnumerator TakeScreenShot(bool debug = false)
        {
            // Only the two landscape orientations rotate the watermark; portrait, face-up or
            // Unknown keep the portrait layout.
            if (currentPhotoOrientation == DeviceOrientation.LandscapeLeft || currentPhotoOrientation == DeviceOrientation.LandscapeRight)
            {
                SetWatermarkOrientation(currentPhotoOrientation);
            }

            // The name comes from local time to the second and is reused for the screenshot, the
            // saved photo and the thumbnail.
            var fileName = string.Format("photo{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

            // The polling below expects the capture to appear under
            // Application.persistentDataPath.
            Application.CaptureScreenshot("/" + fileName);
            // The capture is written after the frame renders, so the coroutine waits and then
            // polls the file once per frame.
            yield return new WaitForSeconds(0.5f);

            // Wait for the we have the file ready.
            while (!File.Exists(Application.persistentDataPath + "/" + fileName))
            {
                yield return null;
            }

            PhotoManager.PhotoProcessingParameters parameters = new PhotoManager.PhotoProcessingParameters();
            parameters.debug = debug;
            parameters.screenshotPath = Path.Combine(Application.persistentDataPath, fileName);
            parameters.savePath = Path.Combine(PhotoManager.Instance.PathSave, fileName);
            parameters.saveThumbnailPath = Path.Combine(PhotoManager.Instance.PathThumbnailSave, fileName);
            parameters.orientation = currentPhotoOrientation;

            // Placeholder to avoid issue with galery trying to load the thumbnail
            File.WriteAllBytes(parameters.savePath, new byte[0]);

            // ProcessPhoto runs on its own thread with the parameters object; the coroutine does
            // not wait for it to finish.
            Thread thread = new Thread(PhotoManager.Instance.ProcessPhoto);
            thread.Start(parameters);

            // Cleared so a later capture without a fresh TakePhoto falls back to the portrait
            // watermark.
            currentPhotoOrientation = DeviceOrientation.Unknown;
            
            Statistics.TakePhotoboothPicture(_currentIdChild, fileName);
            
            // Restores the live-view UI and replays the overlay animation with the "Save" trigger
            // before resuming the feed.
            ResetUI();
            BlackSolid.SetActive(true);
            FlashSolid.SetActive(true);
            BlackSolidAnimator.enabled = true;
            BlackSolidAnimator.SetTrigger("Save");
            _cameraHandler.Play();
        }

        private void ResetUI()
        {
            ResetProps();
            SetWatermarkOrientation(DeviceOrientation.Portrait);
            WatermarkLogo.SetActive(false);
            PhotoScreenUI.SetActive (true);
            CarouselProps.GetComponent<CanvasGroup> ().alpha = 1;
            CarouselProps.GetComponent<CanvasGroup> ().blocksRaycasts = true;
        }

        /// <summary>
        /// Landscape left rotates the logo by -90 and places it at the left edge, half way up;
        /// landscape right rotates it by 90 and places it at the right edge; anything else lays it
        /// flat along the bottom, centred.
        /// </summary>
        private void SetWatermarkOrientation(DeviceOrientation orientation)
        {
            int rotZ;
            Vector2 pivot;
            Vector2 sizeWatermark;
            Vector2 anchoredPosition;

            if (orientation == DeviceOrientation.LandscapeLeft)
            {
                rotZ = -90;

                pivot = new Vector2(0, 0);
                sizeWatermark = new Vector2(ScreenModel.height, watermarkPortraitHeight);
                anchoredPosition = new Vector2(0, Screen.height / 2);
            }
            else if (orientation == DeviceOrientation.LandscapeRight)
            {
                rotZ = 90;

                pivot = new Vector2(0, 0);
                sizeWatermark = new Vector2(ScreenModel.height, watermarkPortraitHeight);
                anchoredPosition = new Vector2(Screen.width, Screen.height / 2);
            }
            else
            {
                rotZ = 0;

                pivot = new Vector2(1, 0);
                sizeWatermark = new Vector2(0, watermarkPortraitHeight);
                anchoredPosition = new Vector2(Screen.width / 2, 0);
            }

            WatermarkLogo.transform.rotation = Quaternion.Euler(0, 0, rotZ);

            RectTransform rt = WatermarkLogo.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0, 0);
            // In landscape, anchorMax equals anchorMin (0,0), so sizeDelta is an absolute size of
            // ScreenModel.height by the portrait height; in portrait, (1,0) stretches across the
            // width, so a width delta of 0 means full width.
            rt.anchorMax = pivot;
            rt.sizeDelta = sizeWatermark;
            rt.position = anchoredPosition;
        }

        void CreateThumbnail(Texture2D tex, string path)
        {
            // Scales the shorter side to ThumbnailSize, then crops a centred square. Example:
            // 1080x1920 with size 256 becomes 256x455, and the offset (0, 99.5) truncates to (0,
            // 99).
            float scale = (float)PhotoManager.Instance.ThumbnailSize / Mathf.Min(tex.width, tex.height);

            TextureScale.Bilinear(tex, (int)(tex.width * scale), (int)(tex.height * scale));

            var offset = new Vector2(tex.width - PhotoManager.Instance.ThumbnailSize, tex.height - PhotoManager.Instance.ThumbnailSize) * 0.5f;

            var pixels = tex.GetPixels((int)offset.x, (int)offset.y, PhotoManager.Instance.ThumbnailSize, PhotoManager.Instance.ThumbnailSize);

            var thumbnailTex = new Texture2D(PhotoManager.Instance.ThumbnailSize, PhotoManager.Instance.ThumbnailSize);

            thumbnailTex.SetPixels(pixels);
            thumbnailTex.Apply();

            File.WriteAllBytes(path, thumbnailTex.EncodeToPNG());
        }
        
        public IEnumerator WaitInitCam()
        {          
            // Polls once per frame, at the end of the frame, until the handler reports the camera
            // ready.
            while (!_cameraHandler.IsInitialize())
            {
                yield return new WaitForEndOfFrame();
            }
            _cameraHandler.SetTexture(CamContainer);
            float baseRotate = _cameraHandler.GetRotationCamera();
            Quaternion rotation = Quaternion.Euler(0f, 0f, baseRotate);
            // The scale of (-1,-1,1) flips both axes in addition to the camera's rotation; the
            // result goes to the material's _Rotation property.
            Matrix4x4 rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, new Vector3(-1.0f, -1f, 1f));           
            CamContainer.material.SetMatrix("_Rotation", rotationMatrix);         
            CamContainer.GetComponent<AspectRatioFitter>().aspectRatio = _cameraHandler.GetRatioCamera();

            SetInteractableButtons(true);
        }

        void SetInteractableButtons(bool active)
        {
            // The default GetComponentsInChildren skips inactive objects, so buttons under a
            // hidden panel keep their previous state.
            Button[] buttons = GetComponentsInChildren<Button>();
            foreach (Button btn in buttons)
            {
                btn.interactable = active;
            }
        }

        public void ResetProps()
        {
            // Puts the prop back in the centre of its parent.
            PropsContainer.transform.localPosition = Vector3.zero;
            // The scale returns to the camera's base zoom, while the zoom snapshot in
            // _container.BaseScale stays unchanged.
            PropsContainer.transform.localScale = new Vector3(1, 1, 1) * PhotoManager.Instance.GetBaseZoom(_cameraHandler.IsFrontFacing());
            PropsContainer.transform.localRotation = Quaternion.identity;
        }   

        public void CheckAllPublicVar()
        {
            if (CamContainer == null)
                Debug.LogError("CamContainer wasn't set.");
            if (PropsContainer != null)
            {
                // The scale read from the editor becomes the first BaseScale; when PropsContainer
                // is missing, _container stays null.
                _container = new ScalableRawImage(PropsContainer.transform.localScale, PropsContainer);
            }
            else
                Debug.LogError("PropsContainer wasn't set.");
            if (VignetteContainer == null)
                Debug.LogError("VignetteContainer wasn't set.");   
            if (CarouselProps == null)
                Debug.LogError("CarouselProps wasn't set.");
            if (PropsScalerShadow == null)
            Debug.LogError("PropsScalerShadow wasn't set.");
        }

        public void LoadPropsNeeded()
        {
            // Each call removes one entry, so taking the element at position 0 again empties the
            // dictionary.
            while (propsLoaded.Count > 0)
            {
                UnloadProp(propsLoaded.ElementAt(0).Key);
            }
            LoadProp(CurrentId);
        }
        
        private void LoadProp(int propsId)
        {
            // Guards against an empty props list, which has no key at any index.
            if (NbElemInCarousel == 0)
                return;

            // The key at position propsId is the Resources path; a failed load or wrong type
            // stores null.
            propsLoaded[propsId] = UnityEngine.Resources.Load(propsPathList.ElementAt(propsId).Key) as Texture;
        }
        
        public void AffectProp(int propsId)
        {
            // Prop 0 hides the container, and no error is logged for it.
            PropsContainer.gameObject.SetActive(propsId != 0);

            if(propsId != 0 && propsLoaded[propsId] == null)
                Debug.LogError(string.Format("Props : {0} wasn't loaded.", propsId));

            PropsContainer.texture = propsLoaded[propsId];
        }
        
        private void UnloadProp(int propsId)
        {
            if (propsId != 0 && propsLoaded[propsId] == null)
                Debug.LogError(string.Format("Props : {0} wasn't loaded.", propsId));

            // The entry is removed from propsLoaded even when its texture was null.
            UnityEngine.Resources.UnloadAsset(propsLoaded[propsId]);
            propsLoaded.Remove(propsId);
        }  

        public void SelectChild(int id)
        {
            // Turns the highlight off on the previous child before turning it on for the new one;
            // at start-up, child 0 is turned off (already disabled by its own Awake) and child 1
            // is turned on.
            VignetteContainer.transform.GetChild (_currentIdChild).GetComponent <VignetteFeedback> ().enabled = false;
            _currentIdChild = id;
            VignetteContainer.transform.GetChild (_currentIdChild).GetComponent <VignetteFeedback> ().enabled = true;
        }
    }
}
