/*
 * Saves camera photos on an Android device, builds square thumbnails for them, pushes reduced
 * copies to a connected console, and downloads console photos into the same folders. ProcessPhoto
 * does the pixel work: it moves or rotates the screenshot into PathSave, resizes it for the
 * console, then crops and shrinks it to a thumbnail. It reports each finished step by enqueuing a
 * PhotoProcessingResult. Update, running on Unity's main thread, drains that locked queue and
 * raises the saved events, refreshes the gallery, uploads, or shows a toast.
 * imagesCurrentlyProcessed lists files still being written, so callers can ask
 * IsPhotoBeingProcessed before reading one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Hjg.Pngcs;
using LanmeRo.Localization;
using LanmeRo.Models;
using LanmeRo.Network;
using LanmeRo.Resources;

namespace LanmeRo.Photo
{
    public class PhotoManager : MonoBehaviour
    {
        public delegate void PhotoSavedHandler(string photoName);
        /// <summary>
        /// Raised from Update with the full path of a photo that ProcessPhoto has written to
        /// PathSave; photos downloaded from the console do not raise it.
        /// </summary>
        public event PhotoSavedHandler OnPhotoSavedHandler;

        public delegate void ThumbnailSavedHandler(string thumbnailName);
        /// <summary>
        /// Raised from Update with the full path of a thumbnail written by ProcessPhoto into
        /// PathThumbnailSave.
        /// </summary>
        public event ThumbnailSavedHandler OnThumbnailSavedHandler;

        /// <summary>
        /// Boxed into the single object argument of ProcessPhoto; savePath and saveThumbnailPath
        /// are full destination paths, and orientation decides whether the screenshot is rotated.
        /// </summary>
        public struct PhotoProcessingParameters
        {
            public string screenshotPath;
            public string savePath;
            public string saveThumbnailPath;
            public bool debug;
            public DeviceOrientation orientation;
        }

        public static PhotoManager Instance { get; private set; }

        public string PathSave { get; private set; }
        public string PathThumbnailSave { get; private set; }

        /// <summary>
        /// Console copy size: 1280 wide by 720 high in the rotated branch of ProcessPhoto, swapped
        /// to 720 by 1280 in the unrotated branch.
        /// </summary>
        public int WidthLightTextureSize { get; private set; }
        public int HeightLightTextureSize { get; private set; }
        public int ThumbnailSize { get; private set; }
        public Vector2 ResolutionPhoto { get; private set; }

        /// <summary>
        /// Full paths of files ProcessPhoto has started but not finished writing; every access
        /// locks the list itself, because ProcessPhoto and IsPhotoBeingProcessed may run on
        /// different threads.
        /// </summary>
        List<string> imagesCurrentlyProcessed = new List<string>();

        /// <summary>
        /// Static so the static helpers can enqueue into it; QueueProcessResult locks it to add and
        /// Update locks it to remove, handing results over to the main thread.
        /// </summary>
        private static Queue<PhotoProcessingResult> _processingResultQueue = new Queue<PhotoProcessingResult>();

        private float _baseZoomNormal;
        private float _baseZoomSelfie;
        private UploadManager _uploadManager;

        /// <summary>
        /// One message for Update: path is the affected file (null for UploadError), and
        /// pictureBytes holds the encoded console copy only for ResizedForConsole.
        /// </summary>
        private struct PhotoProcessingResult
        {
            public enum EventType
            {
                PhotoSavedOnDisk,
                ResizedForConsole,
                ThumbnailSavedOnDisk,
                UploadError
            }

            public byte[] pictureBytes;
            public string path;
            public bool debug;
            public EventType type;
        }


        private void Awake()
        {
            // Only one instance may exist; it is published as Instance and kept across scene
            // loads, and Init runs here so paths and sizes are set before any other member is
            // used.
            WSManagerScript.Assert(PhotoManager.Instance == null);

            PhotoManager.Instance = this;
            DontDestroyOnLoad(gameObject);

            Init();
        }


        /// <summary>
        /// Photos go to a folder under the device's shared Pictures directory, obtained through
        /// Android's Environment class, with thumbnails in a subfolder of it. Both paths keep their
        /// trailing separator, so the plain string concatenation in DownloadPhotoFromConsole yields
        /// a file inside the folder.
        /// </summary>
        private void Init()
        {
            AndroidJavaClass enviro = new AndroidJavaClass("android.os.Environment");
            AndroidJavaObject picturesDirectory = enviro.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", enviro.GetStatic<string>("DIRECTORY_PICTURES"));

            PathSave = System.IO.Path.Combine(picturesDirectory.Call<string>("getAbsolutePath"), "JustDance/");
            PathThumbnailSave = System.IO.Path.Combine(picturesDirectory.Call<string>("getAbsolutePath"), "JustDance/Thumbnail/");

            WidthLightTextureSize = 1280;
            HeightLightTextureSize = 720;
            ThumbnailSize = 80;
            ResolutionPhoto = new Vector2(1024, 576);

            // Starting zoom per camera, read back by GetBaseZoom: 1.5 for the rear camera and 1
            // for the front (selfie) camera.
            _baseZoomNormal = 1.5f;
            _baseZoomSelfie = 1f;
        }

        private void Update()
        {
            // Drains every pending result each frame, so events, gallery refreshes and uploads run
            // on the main thread in the order they were queued.
            while (_processingResultQueue.Count > 0)
            {
                PhotoProcessingResult result;
                lock (_processingResultQueue)
                {
                    result = _processingResultQueue.Dequeue();
                }

                switch (result.type)
                {
                    case PhotoProcessingResult.EventType.ResizedForConsole:
                        //In debug mode push 10 copies of the picture to the console
                        for (int i = result.debug ? 10 : 1; i > 0; --i)
                        {
                            UploadPhoto(result.pictureBytes, result.path);
                        }
                        break;
                    case PhotoProcessingResult.EventType.PhotoSavedOnDisk:
                        if (OnPhotoSavedHandler != null)
                            OnPhotoSavedHandler(result.path);
                        // Makes the new file visible in the Android gallery through a Java helper
                        // class.
                        DisplayInNativeGallery(result.path);
                        break;
                    case PhotoProcessingResult.EventType.ThumbnailSavedOnDisk:
                        if (OnThumbnailSavedHandler != null)
                            OnThumbnailSavedHandler(result.path);
                        break;
                    case PhotoProcessingResult.EventType.UploadError:
                        // Queued only by UploadPhotoCallback on a 507 reply, so the toast tells
                        // the user the console has no room left.
                        Toast.ShowToast(LocalizationManager.Instance.GetLocalizedString(IDTag.PHOTO_TOAST_NOTENOUGHROOM));
                        break;
                    default:
                        break;
                }
            }
        }

        public float GetBaseZoom(bool isFrontFacing)
        {
            return isFrontFacing ? _baseZoomSelfie : _baseZoomNormal;
        }
        
        /// <summary>
        /// Counts only .png files directly in PathSave; thumbnails live in a subfolder and are not
        /// counted. DirectoryInfo.GetFiles throws DirectoryNotFoundException if the folder does not
        /// exist yet.
        /// </summary>
        public int GetPhotoNumberOnDisk()
        {
            DirectoryInfo info = new DirectoryInfo(PathSave);
            FileInfo[] files = info.GetFiles("*.png", SearchOption.TopDirectoryOnly);

            return files.Length;
        }

        public void DeleteAllPhotosOnDisk()
        {
            // The recursive delete also removes the thumbnail subfolder; DownloadPhotoFromConsole
            // recreates both folders before its next write.
            Directory.Delete(PathSave, true);
        }

        /// <summary>
        /// photoName must include the extension, because the same name is used for the photo and
        /// its thumbnail; File.Delete does nothing when either file is absent.
        /// </summary>
        public void DeletePhotoOnDisk(string photoName)
        {
            File.Delete(System.IO.Path.Combine(PathSave, photoName));
            File.Delete(System.IO.Path.Combine(PathThumbnailSave, photoName));
            Statistics.DeletePhoto();
        }

        /// <summary>
        /// Coroutine: photoLocation.Key is the file name without extension, and Value is the
        /// image's path on the console. It skips names that would land outside the photo folders
        /// and photos already on disk. Otherwise it polls the downloader once per frame and, on
        /// success, stores the photo, refreshes the gallery, builds the thumbnail and records the
        /// statistic.
        /// </summary>
        public IEnumerator DownloadPhotoFromConsole(KeyValuePair<string, string> photoLocation)
        {
            string devicePath = PathSave + photoLocation.Key;

            // Rejects names whose full path resolves outside either folder; for example, a Key of
            // '../x' gives a path beside the photo folder rather than inside it.
            if (!IsInsideFolder(PathSave, devicePath + ".png") ||
                !IsInsideFolder(PathThumbnailSave, System.IO.Path.Combine(PathThumbnailSave, photoLocation.Key + ".png")))
            {
                Debug.Log("Invalid photo name received: '" + photoLocation.Key + "'");
                yield break;
            }

            if (System.IO.File.Exists(devicePath + ".png") == false)
            {
                ConsoleServer resourceServer = Manager.Get().ResourceServer;
                ImageDownloader downloader = null;

                // X1 consoles are fetched through the SmartGlass downloader using only the IP;
                // every other console type uses a plain HTTP URL built from IP, port and the
                // console path.
                if (resourceServer.Type == ConsoleServer.ConsoleType.X1)
                {
                    downloader = new SmartGlassImageDownloader(resourceServer.IP, photoLocation.Value);
                }
                else
                {
                    downloader = new WWWImageDownloader("http://" + resourceServer.IP + ":" + resourceServer.Port + photoLocation.Value);
                }

                // Yields one frame at a time, so waiting for the download does not block the game
                // loop.
                while (!downloader.IsDone)
                {
                    yield return null;
                }

                if (downloader.Error == null)
                {
                    // The thumbnail folder lies inside the photo folder: this makes both.
                    Directory.CreateDirectory(PathThumbnailSave);
                    File.WriteAllBytes(devicePath + ".png", downloader.Bytes);
                    DisplayInNativeGallery(devicePath + ".png");
                    CreateThumbnail(downloader.Texture, photoLocation.Key + ".png");
                    Statistics.ReceivePhotoboothPicture(photoLocation.Key + ".png");
                }
                else
                {

                    Debug.Log("Failed to download image. Error: " + downloader.Error + ", URI: '" + photoLocation.Value + "'");
                }
            }
            else
            {
                Debug.Log("File Exist !");
            }
        }

        /// <summary>
        /// Appending the separator keeps out siblings that share the prefix: with folder /p/Photos,
        /// the path /p/PhotosX/a.png fails because it does not start with /p/Photos/. The
        /// comparison is ordinal, so case must match exactly.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string fullFolder = System.IO.Path.GetFullPath(folder);
            if (!fullFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                fullFolder += System.IO.Path.DirectorySeparatorChar;

            return System.IO.Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.Ordinal);
        }

        /// <summary>
        /// Scales the texture so its shorter side equals ThumbnailSize, then copies the centred
        /// square. For a 1024 by 576 texture, the ratio is 80/576 ≈ 0.139, giving 142 by 80. The
        /// offset is ((142-80)/2, 0) = (31, 0), so columns 31 to 110 are kept. The lines after the
        /// scale call read tex.width and tex.height as the scaled size.
        /// </summary>
        private void CreateThumbnail(Texture2D tex, string nameFile)
        {
            float ratioThumbnail = (float)ThumbnailSize / (float)Mathf.Min(tex.width, tex.height);

            // We need to resize the texture to fill the whole thumbnail. 
            // Thus, we do it according to the smallest dimension between the thumbnail and the texture. 
            TextureScale.Bilinear(tex, (int)(tex.width * ratioThumbnail), (int)(tex.height * ratioThumbnail));

            // Then we take only the center of the image. 
            Vector2 vec = new Vector2(tex.width - ThumbnailSize, tex.height - ThumbnailSize) * 0.5f;
            Color[] centerPixels = tex.GetPixels((int)vec.x, (int)vec.y, ThumbnailSize, ThumbnailSize);

            // Finning, we apply them to our newly create thumbnail. 
            Texture2D thumbnail = new Texture2D(ThumbnailSize, ThumbnailSize);
            thumbnail.SetPixels(centerPixels);
            thumbnail.Apply();

            // Just transforming into bytes.
            var bytes = thumbnail.EncodeToPNG();
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(PathThumbnailSave, nameFile), bytes);
        }
        
        /// <summary>
        /// Takes an object, which must be a boxed PhotoProcessingParameters, matching a thread
        /// start signature. Both output paths are marked busy first, and each is released and
        /// announced only after its file is fully written.
        /// </summary>
        public void ProcessPhoto(object paramsObject)
        {
            PhotoProcessingParameters procParams = (PhotoProcessingParameters)paramsObject;

            lock (imagesCurrentlyProcessed)
            {
                imagesCurrentlyProcessed.Add(procParams.savePath);
                imagesCurrentlyProcessed.Add(procParams.saveThumbnailPath);
            }

            // Only the two landscape orientations are rotated; the rotated image is then written
            // with rows and columns exchanged.
            bool isReverseOrientation =
                procParams.orientation == DeviceOrientation.LandscapeLeft ||
                procParams.orientation == DeviceOrientation.LandscapeRight;

            //Read the image and download pixels
            PngReader imageReader = Hjg.Pngcs.FileHelper.CreatePngReader(procParams.screenshotPath);
            imageReader.SetUnpackedMode(false); //Deactivate "unpacked mode" to get composite data
            // The whole image is held in memory as one byte array per row, with channels
            // interleaved.
            byte[][] imageArray = imageReader.ReadRowsByte().ScanlinesB;

            //Resize the image and save it to masterPath
            File.Delete(procParams.savePath);
            int destinationWidth;
            int destinationHeight;

            if (isReverseOrientation)
            {
                //Swap width and height lengths
                //If in landscape, the final width is final height
                imageArray = ImageProcessor.rotatePixels(imageArray, imageReader.ImgInfo.Cols, imageReader.ImgInfo.Rows, procParams.orientation);

                ImageInfo imageInfo = new ImageInfo(imageReader.ImgInfo.Rows, imageReader.ImgInfo.Cols, 8, false);
                PngWriter imageWriter = Hjg.Pngcs.FileHelper.CreatePngWriter(procParams.savePath, imageInfo, true);
                WritePng(imageArray, imageReader, imageWriter);

                File.Delete(procParams.screenshotPath); //Remove no longer needed screenshot

                destinationWidth = WidthLightTextureSize;
                destinationHeight = HeightLightTextureSize;
            }
            else
            {
                //Move masterFile to its final place
                File.Move(procParams.screenshotPath, procParams.savePath);

                destinationWidth = HeightLightTextureSize;
                destinationHeight = WidthLightTextureSize;
            }

            // The full-size photo is complete at this point, so it is released before the slower
            // resize and thumbnail steps.
            lock (imagesCurrentlyProcessed)
            {
                imagesCurrentlyProcessed.Remove(procParams.savePath);
            }

            QueueProcessResult(PhotoProcessingResult.EventType.PhotoSavedOnDisk, procParams.savePath, null, false);

            //Create a lower quality image and push it to the console
            imageArray = ImageProcessor.resizePixels(imageArray, destinationWidth, destinationHeight);
            // The console copy is encoded into memory, not saved to disk; Update uploads it later.
            PushProcessResult(imageArray, imageReader, procParams.savePath, procParams.debug);

            //Create a square thumbnail for the preview in App and photo roll
            
            imageArray = isReverseOrientation ?
                ImageProcessor.cropPixels(imageArray, destinationHeight, destinationHeight) :
                ImageProcessor.cropPixels(imageArray, destinationWidth, destinationWidth);
            imageArray = ImageProcessor.resizePixels(imageArray, ThumbnailSize, ThumbnailSize);

            // The thumbnail is written at 8 bits per channel without alpha, with chunks copied
            // from the original screenshot.
            var thumbnailInfo = new ImageInfo(ThumbnailSize, ThumbnailSize, 8, false);
            var thumbnailWriter = Hjg.Pngcs.FileHelper.CreatePngWriter(procParams.saveThumbnailPath, thumbnailInfo, true);
            WritePng(imageArray, imageReader, thumbnailWriter);

            lock (imagesCurrentlyProcessed)
            {
                imagesCurrentlyProcessed.Remove(procParams.saveThumbnailPath);
            }

            QueueProcessResult(PhotoProcessingResult.EventType.ThumbnailSavedOnDisk, procParams.saveThumbnailPath, null, false);
        }

        /// <summary>
        /// Width is the bytes per row divided by the channel count; a 3840-byte row with 3 channels
        /// gives 3840 / 3 = 1280 pixels. Height is the row count.
        /// </summary>
        private static void PushProcessResult(byte[][] imgArray, PngReader imgReader, string path, bool debug)
        {
            MemoryStream memoryStream = new MemoryStream();

            ImageInfo consoleImgInfo = new ImageInfo(imgArray[0].Length / imgReader.ImgInfo.Channels, imgArray.GetLength(0), 8, false);
            PngWriter writer = new PngWriter(memoryStream, consoleImgInfo);
            WritePng(imgArray, imgReader, writer);

            QueueProcessResult(PhotoProcessingResult.EventType.ResizedForConsole, path, memoryStream.ToArray(), debug);
        }
        
        /// <summary>
        /// Order matters for the PNG layout: safe ancillary chunks from the source go before the
        /// pixel rows, the rest go after, and End finishes the file or stream.
        /// </summary>
        private static void WritePng(byte[][] imgArray, PngReader reader, PngWriter writer)
        {
            writer.SetUseUnPackedMode(false);
            writer.CopyChunksFirst(reader, Hjg.Pngcs.Chunks.ChunkCopyBehaviour.COPY_ALL_SAFE);

            writer.WriteRowsByte(imgArray);

            writer.CopyChunksLast(reader, Hjg.Pngcs.Chunks.ChunkCopyBehaviour.COPY_ALL_SAFE);
            writer.End();
        }

        private void UploadPhoto(byte[] encodePhoto, string path)
        {
            ConsoleServer consoleServer = Manager.Get().ResourceServer;
            if(consoleServer == null)
            {
                Debug.Log("Not connected to a console");
                return;
            }

            if(_uploadManager == null)
            {
                _uploadManager = gameObject.AddComponent<UploadManager>();
                _uploadManager.Init(consoleServer.IP);
            }
            
            _uploadManager.SendImage(encodePhoto, path, "http://" + consoleServer.IP + ":" + consoleServer.Port + "/" + "upload", UploadPhotoCallback);
        }

        /// <summary>
        /// Only failures whose message starts with 507, the HTTP Insufficient Storage status,
        /// produce anything; every other outcome is ignored. It enqueues a result rather than
        /// showing the toast, so the toast appears from Update.
        /// </summary>
        private void UploadPhotoCallback(bool success, string errorMessage, string postLocation)
        {
            if( success == false && errorMessage.Substring(0, 3) == "507" )
            {
                QueueProcessResult(PhotoProcessingResult.EventType.UploadError, null, null, false);
            }
        }

        //Thread safe way of adding an item to the message queue
        private static void QueueProcessResult(PhotoProcessingResult.EventType type, string path, byte[] pictureBytes, bool debug)
        {
            // Every field is assigned before the struct is enqueued, as C# requires for an
            // unassigned local struct.
            PhotoProcessingResult result;
            result.path = path;
            result.pictureBytes = pictureBytes;
            result.debug = debug;
            result.type = type;

            lock (_processingResultQueue)
            {
                _processingResultQueue.Enqueue(result);
            }
        }

        /// <summary>
        /// Expects a full path, as stored in PhotoProcessingParameters; a bare file name never
        /// matches.
        /// </summary>
        public bool IsPhotoBeingProcessed(string image)
        {
            lock (imagesCurrentlyProcessed)
            {
                return imagesCurrentlyProcessed.Contains(image);
            }
        }

        private void DisplayInNativeGallery(string photoPath)
        {
            RefreshGallery(photoPath);
        }


        /// <summary>
        /// Calls a static refresh method on a bundled Java class, passing the current activity and
        /// the file path; the using blocks dispose the two class handles.
        /// </summary>
        private void RefreshGallery(string photoPath)
        {
            using (AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaClass androidClass = new AndroidJavaClass("com.valdemex.jd.refreshgallery.Gallery"))
                {
                    AndroidJavaObject context = actClass.GetStatic<AndroidJavaObject>("currentActivity");
                    androidClass.CallStatic("refresh", context, photoPath);
                }
            }
        }

    }
}
