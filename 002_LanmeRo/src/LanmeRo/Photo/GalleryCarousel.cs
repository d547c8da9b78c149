using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LanmeRo;
using LanmeRo.Graphics;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

namespace LanmeRo.Photo
{
    /// <summary>
    /// Deals with the thumbnail;
    /// Move the thumbnail container;
    /// Triggering event when clicking on a thumbnail;
    /// Delete a thumbnail.
    /// </summary>
    public class GalleryCarousel : MonoBehaviour
	{
        // raised when clicking on a thumbnail. Receives the origin thumbnail's Id
        public delegate void ThumbnailClickedHandler (int idThumbnail);
        public static ThumbnailClickedHandler OnThumbnailClick;

        public GameObject Thumbnail;
        public GameObject GalleryDateBlock;
        public RawImage TitleBackground;

        public List<Material> Materials;
        public float ScrollDuration;
        private GameObject currentThumbnail;

        private List<GameObject> thumbnails = new List<GameObject>();
        private List<RawImage> colorBarsRawImages = new List<RawImage>();
        private List<string> thumbnailPaths = new List<string>();


        void Awake()
        {
            PhotoManager.Instance.OnThumbnailSavedHandler += OnThumbnailSaved;
        }

        void OnDestroy()
        {
            PhotoManager.Instance.OnThumbnailSavedHandler -= OnThumbnailSaved;
        }

        void Start()
        {
            if(Thumbnail == null)
            {
                Debug.LogError("ThumbnailPrefab wasn't set.");
            }

            if (GalleryDateBlock == null)
            {
                Debug.LogError("GalleryDateBlock wasn't set.");
            }
        }

        /// <summary>
        /// Populate Carousel with the corresponding Thumbnails from the thumbnails folder
        /// </summary>
        public void InstantiateGalleryThumbnailAndColorBars(FileInfo[] photosInfos)
        {
            // The default DateTime never equals a real photo date, so the first file always opens
            // a new date block.
            DateTime latestPhotoCreationDate = new DateTime();
            GameObject newGalleryDateBlockResource = null;
            Transform thumbnailParentContainer = null;
	        var frenchDateFormatInfo = new CultureInfo("fr-FR").DateTimeFormat;

            foreach (var fileInfo in photosInfos)
            {
                // Groups consecutive files by day; since the input is sorted by write time but
                // grouped by creation time, one day can appear as more than one block.
                if (fileInfo.CreationTime.Date != latestPhotoCreationDate.Date)
                {
                    newGalleryDateBlockResource = Instantiate(GalleryDateBlock);
                    newGalleryDateBlockResource.transform.SetParent(this.transform, false); // add the date and its thumbnails to the carousel
                    
                    latestPhotoCreationDate = fileInfo.CreationTime.Date;

                    // get the container that will contain thumbnails (according to the date above them)
                    thumbnailParentContainer = newGalleryDateBlockResource.transform.Find("Thumbnails");

	                var currentGalDateBlockScript = newGalleryDateBlockResource.GetComponent<GalleryDateBlock>();
                    // add the colorBar and its picture to a list (list used, later, for coloring the titleBackground and set all the colorBars colors)
                    colorBarsRawImages.Add(currentGalDateBlockScript.ColorBar);
					// set the date above the thumbnail (French short date format). The same date is going to be used the next turns (until current date != latest date)
	                currentGalDateBlockScript.Date.text = latestPhotoCreationDate.ToString(frenchDateFormatInfo.ShortDatePattern);
                }
                // add the thumbnail in its respective daily container (above)
                GameObject thumbnail = Instantiate(Thumbnail);
                thumbnail.transform.SetParent(thumbnailParentContainer, false);
                // Passes the GameObject rather than an index so that a click after a deletion
                // still resolves to the current position.
                thumbnail.GetComponent<Button>().onClick.AddListener(delegate { ThumbnailClick(thumbnail); });

                thumbnails.Add(thumbnail);

	            var thumbnailUrl = "file:///" + Path.Combine(PhotoManager.Instance.PathThumbnailSave, fileInfo.Name);

                // if the current thumbnail is being processed, prepare for updating the thumbnail url after it has been saved
				if (PhotoManager.Instance.IsPhotoBeingProcessed(Path.Combine(PhotoManager.Instance.PathThumbnailSave, fileInfo.Name)))
	            {
		            // Stores the bare name so OnThumbnailSaved can find this entry and replace it
		            // with a URL once the file is written.
		            thumbnailPaths.Add(fileInfo.Name);
		            thumbnail.GetComponentInChildren<ImageLoaderComponent>().ImageUrl = "local://black_bg";
                }
                else
                {
		            thumbnailPaths.Add(thumbnailUrl);
		            thumbnail.GetComponentInChildren<ImageLoaderComponent>().ImageUrl = thumbnailUrl;
                }
            }
            ResetColorBarsColors();
		}

        /// <summary>
        /// Call the delegate event OnThumbnailClick (which will be called by the Gallery).
        /// </summary>
        /// <param name="thumbnail">the thumbnail clicked.</param>
        public void ThumbnailClick(GameObject thumbnail)
        {
            if (OnThumbnailClick != null)
            {
                // Looks up the index at click time, so deleted thumbnails earlier in the list are
                // accounted for.
                OnThumbnailClick(thumbnails.IndexOf(thumbnail));
            }
        }

        /// <summary>
        /// Manage the "selector" of the gallery. It will enable the feedback of the selected thumbnail.
        /// In addition to that, also set the title's background according to the current thumbnail's colorBar's color.
        /// </summary>
        /// <param name="thumbnailIndex">the id of the thumbnail (according to its creation date).</param>
        public void SelectThumbnail(int thumbnailIndex)
        {
            if (currentThumbnail != null)
            {
                currentThumbnail.GetComponent<VignetteFeedback>().enabled = false;
            }

            GameObject newCurrentThumbnail = thumbnails[thumbnailIndex];
            newCurrentThumbnail.GetComponent<VignetteFeedback>().enabled = true;

            currentThumbnail = newCurrentThumbnail;

			// jump up 2 father:
            //		Thumbnail -> Container[BOX] -> LineThumbnails ; LineThumbnails = <LineThumbnails>
            Transform lineThumbnailsParentInfo = currentThumbnail.transform.parent.transform.parent;

            // On thumbnailClick, set title background's color according to the color bar of the line
            TitleBackground.material = lineThumbnailsParentInfo.transform.Find("ColorBar").GetComponentInChildren<RawImage>().material;

            //Determine the x position and start to scroll the gallery carousel to the thumbnail's position 
		    StartCoroutine(ScrollGalleryCarousel(currentThumbnail.transform.localPosition.x + lineThumbnailsParentInfo.localPosition.x, ScrollDuration));
		}

	    private IEnumerator ScrollGalleryCarousel(float thumbnailPositionX, float duration)
	    {
			// The math to calculate where to put the carousel according to the target
		    float targetX = ScreenModel.width * 0.5f - thumbnailPositionX;
            Transform galleryCarouselContent = transform;
		    // Clamps between the content's right edge and 0, so the strip never scrolls past
		    // either end.
		    targetX = Mathf.Max(targetX, ScreenModel.width - galleryCarouselContent.GetComponent<RectTransform>().sizeDelta.x);
		    targetX = Mathf.Min(targetX, 0);

	        float startTime = Time.time;
	        float startX = galleryCarouselContent.localPosition.x;

	        while (Time.time < startTime + duration)
	        {
	            // A square-root curve, so the scroll moves fast at first and then slows; for
	            // example, at half the duration it has covered about 71% of the distance.
	            float progress = Mathf.Pow((Time.time - startTime)/duration, 0.5f);
	            float x = startX + progress*(targetX - startX);

	            galleryCarouselContent.localPosition = new Vector3(x, galleryCarouselContent.localPosition.y,
	                galleryCarouselContent.localPosition.z);

	            yield return null;
	        }

	        //make sure finishes at exact position despite using floats
	        galleryCarouselContent.localPosition = new Vector3(targetX, galleryCarouselContent.localPosition.y, galleryCarouselContent.localPosition.z);
	    }


		/// <summary>
		/// Related to the GalleryCarousel : Destroy the current thumbnail in the carousel
		/// </summary>
		/// <param name="idToDelete">id to remove in currLineThumbnails based on the current thumbnail's index involved by the deletion</param>
		public void DeleteThumbnail(int idToDelete)
		{
			GameObject thumbnailToDelete = thumbnails[idToDelete];
			// Takes the line of the selected thumbnail, so callers must delete the selected one.
			// Gallery.DeletePhoto does this with currentId.
			Transform currentLineThumbnails = currentThumbnail.transform.parent;

            thumbnailToDelete.transform.SetParent(null);
            thumbnails.Remove(thumbnailToDelete);
		    thumbnailPaths.RemoveAt(idToDelete);

            // destroy the thumbnail's reference (and thumbnail itself)
            Destroy(thumbnailToDelete.gameObject);

            // Clean empty parent Date
            if (currentLineThumbnails.childCount == 0)
			{
				Transform galleryDateBlock = currentLineThumbnails.transform.parent;
			    colorBarsRawImages.Remove(galleryDateBlock.GetComponent<GalleryDateBlock>().ColorBar);
                ResetColorBarsColors();

                galleryDateBlock.transform.SetParent(null);
                Destroy(galleryDateBlock.gameObject);
            }

            // Cleared because it may have pointed at the destroyed object; the next
            // SelectThumbnail sets it again.
            currentThumbnail = null;

        }

	    public void ResetColorBarsColors()
	    {
		    int colorIndex = 0;
	        foreach (var colorBarsRawImage in colorBarsRawImages)
	        {
	            colorBarsRawImage.material = Materials[colorIndex];
				// Cycles through the materials, so with 3 materials the blocks get colours
				// 0,1,2,0,1,...; Materials must not be empty.
				colorIndex = (colorIndex + 1) % Materials.Count;
	        }
	    }

	    /// <summary>
		/// Update thumbnails that had no image once their file has been saved
		/// </summary>
		void OnThumbnailSaved(string thumbnailPath)
	    {
            string thumbnailName = thumbnailPath.Replace(PhotoManager.Instance.PathThumbnailSave, string.Empty);

            for (int i = 0; i < thumbnailPaths.Count; i++)
	        {
	            if (thumbnailName.Equals(thumbnailPaths[i]))
	            {
	                thumbnailPaths[i] = "file:///" + thumbnailPath;
	                thumbnails[i].GetComponent<VignetteFeedback>().PhotoMiniature.GetComponent<ImageLoaderComponent>().ImageUrl = thumbnailPaths[i];
				// Stops at the first match because each thumbnail file name appears only once.
				break;
                }
	        }
        }
	}
}
