/*
 * Lists the PNG photos in PhotoManager's save folder, newest first, and browses them with three
 * reusable image objects for the previous, current and next photo. SwipeHandler events move
 * currentId and rotate both photoPaths and imagesComponent so list position always matches
 * PhotoIndex. GalleryCarousel thumbnails share the same ordering, so a photo's index in
 * photosNames is also its thumbnail index. A photo still being written is stored in its slot as a
 * bare file name with a black placeholder, and OnPhotoSaved later swaps it for a file URL. Awake
 * subscribes to events, Start reads the disk, and OnDestroy undoes both.
 */
using System;
using System.Collections.Generic;
using LanmeRo;
using LanmeRo.Audio;
using LanmeRo.Graphics;
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using System.Linq;

namespace LanmeRo.Photo
{
	public class Gallery : MonoBehaviour
	{
	    /// <summary>
	    /// Slot numbers used in both photoPaths and imagesComponent. ShiftImageContainers relies on
	    /// Previous being 0 and Next being 2.
	    /// </summary>
	    private enum PhotoIndex
	    {
	        Previous = 0,
	        Current = 1,
	        Next = 2
	    }

        public delegate void CloseGalleryHandler();
		/// <summary>
		/// Static, so it is shared by all Gallery instances and is not cleared when one is
		/// destroyed.
		/// </summary>
		public static CloseGalleryHandler OnCloseGalleryScreen;


	    public GameObject PhotoImagePrefab;
		public GameObject EmptyState;
		public GameObject RightBtns;
	    public GameObject TopMenu;
		public GameObject BottomMenu;
        public GameObject ValidationHUD;

		[SerializeField] private SwipeHandler swipeHandler;

		private string[] photoPaths = new string[3];
		/// <summary>
		/// The order of this list is rotated by ShiftImageContainers, so a slot's object changes
		/// over time, but index i always displays photoPaths[i].
		/// </summary>
		private List<GameObject> imagesComponent = new List<GameObject>(3);
	    /// <summary>
	    /// Index into photosNames, where 0 is the most recently written photo.
	    /// </summary>
	    private int currentId = 0;
		private int currentIdChild = 0;
		/// <summary>
		/// Set by DeletePhoto so that the next OnEndingSwipe reloads the neighbours around
		/// currentId instead of rotating the slots.
		/// </summary>
		private bool swipeFromClick = false;

		private List<string> photosNames = new List<string>();
		[SerializeField] private GalleryCarousel galleryCarousel;

        void Awake ()
        {
			Statistics.EnterGallery();

            // These subscriptions, including the static carousel event, are removed in OnDestroy;
            // otherwise the publishers would keep calling into a destroyed gallery.
            swipeHandler.OnStartSwipe += OnStartSwipePhoto;
			swipeHandler.OnEndedSwipe += OnEndingSwipe;
			PhotoManager.Instance.OnPhotoSavedHandler += OnPhotoSaved;

			GalleryCarousel.OnThumbnailClick += ThumbnailClick;

			// Exactly three image objects are created and reused for the gallery's lifetime; they
			// start without a parent.
			for (int i = 0; i < 3; i++)
			{
				imagesComponent.Add(Instantiate(PhotoImagePrefab));
			}
		}

		void OnDestroy()
		{
            // Releases the back-button claim that ToggleValidationHUDVisibility may have left set.
            UIManagerScript.Instance.BackButtonHandled = false;
			swipeHandler.OnStartSwipe -= OnStartSwipePhoto;
			swipeHandler.OnEndedSwipe -= OnEndingSwipe;
			PhotoManager.Instance.OnPhotoSavedHandler -= OnPhotoSaved;

			GalleryCarousel.OnThumbnailClick -= ThumbnailClick;

			// Destroys the three images created in Awake explicitly, because they were
			// instantiated without a parent and are not tied to this object's lifetime.
			foreach (var photoImage in imagesComponent)
			{
				Destroy(photoImage);
			}
			imagesComponent.Clear();
		}

	    void Start ()
	    {
			// In case PhotoPrefab or Carousel haven't got their respective script
			CheckAllPublicVar();

            DirectoryInfo dir = new DirectoryInfo(PhotoManager.Instance.PathSave);
            FileInfo[] info = dir.GetFiles("*.png", SearchOption.TopDirectoryOnly);
            // Sorts newest first. The same sorted array feeds photosNames and the carousel, which
            // keeps photo and thumbnail indices aligned.
            Array.Sort(info, (a,b) => b.LastWriteTime.CompareTo(a.LastWriteTime));

            InitListPhoto(info);

			// if no photo found, make the appropriate changes to the gallery
			if (photosNames.Count == 0)
			{
				// Returning here matters: with no photos, LoadPhoto leaves photoPaths[Current]
				// null, and the StartsWith call in InitPhotosAndSwipe would throw.
				ShowEmptyGallery();
				return;
			}

			InitPhotosAndSwipe();

			// Must run after InitListPhoto, because it keeps only thumbnails whose name appears in
			// photosNames.
			CleanThumbnails();
		    galleryCarousel.InstantiateGalleryThumbnailAndColorBars(info);

		    // Highlights the newest thumbnail; this needs the carousel's thumbnails to have been
		    // created on the line above.
		    SelectChild(0);
		}

        void Update()
        {
            // Escape closes the HUD only while it is showing and this gallery holds the back
            // button.
            if (Input.GetKeyDown(KeyCode.Escape) && UIManagerScript.Instance.BackButtonHandled && ValidationHUD.activeSelf)
            {
                ToggleValidationHUDVisibility(false);
            }
        }


        /// <summary>
        /// Shows either the validation HUD or the top menu, never both, and claims the back button
        /// while the HUD is visible.
        /// </summary>
        public void ToggleValidationHUDVisibility(bool visible)
        {
            ValidationHUD.SetActive(visible);
            TopMenu.SetActive(!visible);

            UIManagerScript.Instance.BackButtonHandled = visible;
        }

        public void ExitGallery ()
		{
			// Null when nobody has subscribed.
			if (OnCloseGalleryScreen != null)
			{
				OnCloseGalleryScreen();
			}
		}

		private void CheckAllPublicVar()
		{
			if (galleryCarousel == null)
			{
				Debug.LogError("Carousel script wasn't set.");
			}

			if (PhotoImagePrefab == null)
			{
				Debug.LogError("PhotoPrefab wasn't set.");
			}
		}

	    /// <summary>
	    /// Names are added in the sorted order received, so list position equals display order.
	    /// </summary>
	    private void InitListPhoto (FileInfo[] photoFiles)
	    {
            for (int i = 0; i < photoFiles.Length; i++)
            {
                FileInfo file = photoFiles[i];

                photosNames.Add(file.Name);

                if (!File.Exists(Path.Combine(PhotoManager.Instance.PathThumbnailSave, file.Name)))
                {
                    RebuildThumbnail(file);
                }
            }
        }

		private void RebuildThumbnail(FileInfo file) { }

		/// <summary>
		/// Loads the first photo as the current one and the second photo as the next one,
		/// then sets the current photo on the SwipeHandler's bottom container
		/// </summary>
		private void InitPhotosAndSwipe()
		{
			// With a single photo, LoadPhoto(1) is out of range and leaves the Next slot
			// untouched.
			LoadPhoto(0, PhotoIndex.Current);
		    LoadPhoto(1, PhotoIndex.Next);

			// check if the current photo is available, otherwise apply the path of black thumbnail
		    if (photoPaths[(int)PhotoIndex.Current].StartsWith("file:"))
		    {
		        // Same prefix test as CreateImageContent: a bare name means the photo is still
		        // being processed, so the black placeholder is shown.
		        imagesComponent[(int)PhotoIndex.Current].GetComponent<ImageLoaderComponent>().ImageUrl = photoPaths[(int)PhotoIndex.Current];
		    }
		    else
		    {
		        imagesComponent[(int)PhotoIndex.Current].GetComponent<ImageLoaderComponent>().ImageUrl = "local://black_bg";
            }

			// Set PhotoImage as child of bottom swipe Container
		    imagesComponent[(int)PhotoIndex.Current].transform.SetParent(swipeHandler.BottomContainer.transform, false);
		}

		/// <summary>
		/// Remove thumbnails that doesn't have a counterpart in the photos folder.
		/// </summary>
		private void CleanThumbnails()
		{
			// Thumbnails are matched to photos by file name alone.
			var dirThumbnail = new DirectoryInfo(PhotoManager.Instance.PathThumbnailSave);
			var thumbnails = dirThumbnail.GetFiles("*.png");

			foreach (var fileInfo in thumbnails)
			{
				if (!photosNames.Contains(fileInfo.Name))
				{
					File.Delete(Path.Combine(PhotoManager.Instance.PathThumbnailSave, fileInfo.Name));
				}
			}
		}

	    /// <summary>
	    /// Ids before the first or after the last photo are ignored, so the slot keeps its old
	    /// content. For a photo still being processed, the bare name is stored so OnPhotoSaved can
	    /// find this slot later.
	    /// </summary>
	    private void LoadPhoto(int id, PhotoIndex index)
	    {
            if (id < 0 || id >= photosNames.Count)
            {
                return;
            }

	        if (PhotoManager.Instance.IsPhotoBeingProcessed(Path.Combine(PhotoManager.Instance.PathSave, photosNames[id])))
	        {
	            imagesComponent[(int) index].GetComponent<ImageLoaderComponent>().ImageUrl = "local://black_bg";
                photoPaths[(int)index] = photosNames[id];
            }
	        else
	        {
                photoPaths[(int)index] = "file:///" + Path.Combine(PhotoManager.Instance.PathSave, photosNames[id]);
	            imagesComponent[(int)index].GetComponent<ImageLoaderComponent>().ImageUrl = photoPaths[(int)index];
            }
		}

		/// <summary>
		/// Activates the photo image of the given index and refreshes its ImageLoader url
		/// </summary>
		private GameObject CreateImageContent (PhotoIndex index)
		{
			// Activates the slot's object and points it at the slot's URL, or at the placeholder
			// when the slot holds a bare name.
			var photoImage = imagesComponent[(int)index];
			photoImage.SetActive(true);

			photoImage.GetComponent<ImageLoaderComponent>().ImageUrl = photoPaths[(int)index].StartsWith("file:") ? photoPaths[(int)index] : "local://black_bg";
			return photoImage;
		}

		/// <summary>
		/// Called by SwipeHandler, which reads canMove to decide whether the drag may proceed.
		/// currentId changes here, at the start of the swipe, and OnEndingSwipe loads neighbours
		/// relative to the new value.
		/// </summary>
		public void OnStartSwipePhoto(SwipeHandler.SwipeType swipeDirection, ref bool canMove, Transform parent)
		{
			canMove = CanMoveInDirection(swipeDirection);

			if (canMove == true)
			{
				if (swipeDirection == SwipeHandler.SwipeType.SwipeForward)
				{
					currentId++;
				}
				else if (swipeDirection == SwipeHandler.SwipeType.SwipeBack)
				{
					currentId--;
				}

				// Enabled for the duration of the swipe and disabled again in OnEndingSwipe.
				swipeHandler.TopContainer.GetComponent<RawImage>().enabled = true;
				if (swipeDirection == SwipeHandler.SwipeType.SwipeForward)
				{
					// On a forward swipe the Previous object is detached; ShiftImageContainers
					// then moves this same object into the Next slot.
					imagesComponent[(int)PhotoIndex.Previous].transform.SetParent(null);
				}

				// The incoming photo is the neighbour slot in the swipe direction, placed under
				// the container SwipeHandler passes in and stretched to fill it.
				GameObject newImageContent = CreateImageContent(swipeDirection == SwipeHandler.SwipeType.SwipeForward ? PhotoIndex.Next : PhotoIndex.Previous);
				newImageContent.transform.SetParent(parent, false);
				ResetGameObjectPosition(newImageContent.GetComponent<RectTransform>());

				SelectChild(currentId);
			    // Buttons stay disabled until OnEndingSwipe so a delete or share cannot act
			    // mid-swipe.
			    ToggleButtonsInteractionState(false);
			}
		}

		public void OnEndingSwipe(SwipeHandler.SwipeType swipeDirection, Transform objectToDispose)
	    {
            // Re-enabled before the early return so a cancelled swipe does not leave the buttons
            // locked.
            ToggleButtonsInteractionState(true);

            if (swipeDirection == SwipeHandler.SwipeType.SwipeNone)
			    return;

            // After DeletePhoto, the Current slot already holds the right photo, so only the
            // neighbours are refreshed and no rotation happens.
            if (swipeFromClick == true)
            {
                LoadPhoto(currentId - 1, PhotoIndex.Previous);
                LoadPhoto(currentId + 1, PhotoIndex.Next);

                imagesComponent[(int)PhotoIndex.Current].GetComponent<ImageLoaderComponent>().ImageUrl = photoPaths[(int)PhotoIndex.Current];

                swipeFromClick = false;
                return;
            }

			swipeHandler.TopContainer.GetComponent<RawImage>().enabled = false;

			if (swipeDirection == SwipeHandler.SwipeType.SwipeForward)
			{
				// Forward: the slots shift left. If currentId is now 5, slots that held 3, 4, 5
				// now hold 4, 5, and 6 is loaded into Next.
				photoPaths[(int)PhotoIndex.Previous] = photoPaths[(int)PhotoIndex.Current];
				photoPaths[(int)PhotoIndex.Current] = photoPaths[(int)PhotoIndex.Next];

				// Index 0 is removed and reinserted at the end, giving [old Current, old Next, old
				// Previous], which mirrors the path shift above.
				ShiftImageContainers((int)PhotoIndex.Previous);

                LoadPhoto(currentId + 1, PhotoIndex.Next);
			}
			else
			{
				// Backward mirror: the slots shift right and Previous is reloaded for currentId -
				// 1.
				photoPaths[(int)PhotoIndex.Next] = photoPaths[(int)PhotoIndex.Current];
				photoPaths[(int)PhotoIndex.Current] = photoPaths[(int)PhotoIndex.Previous];

				ShiftImageContainers((int)PhotoIndex.Next);

				LoadPhoto(currentId - 1, PhotoIndex.Previous);
			}
		}

	    /// <summary>
	    /// After RemoveAt the list has two items, so Insert at Count - id puts id 0 at the end and
	    /// id 2 at the front. Any other id would leave the order unchanged.
	    /// </summary>
	    private void ShiftImageContainers(int imgIdToMove)
	    {
	        GameObject photoImageToMove = imagesComponent[imgIdToMove];
	        imagesComponent.RemoveAt(imgIdToMove);
	        imagesComponent.Insert(imagesComponent.Count - imgIdToMove, photoImageToMove);

			// the new "swipe image" is now the center image
		    if (imgIdToMove == (int) PhotoIndex.Next)
		    {
		        // After a backward rotation, the object moved to the front is attached to
		        // TopContainer and reset, and the object now in the Next slot is detached.
		        photoImageToMove.transform.SetParent(swipeHandler.TopContainer.transform, false);
		        ResetGameObjectPosition(photoImageToMove.GetComponent<RectTransform>());

		        imagesComponent[(int) PhotoIndex.Next].transform.SetParent(null);
            }
			// just remove the container of the "old" image
		    else
		    {
		        photoImageToMove.transform.SetParent(null);
            }
	    }

        private void ResetGameObjectPosition (RectTransform rectTransform)
        {
            // Zero offsets make the rect coincide with its anchors, and unit scale discards any
            // scale from the prefab or a previous parent.
            rectTransform.offsetMin = new Vector2(0f, 0f);
            rectTransform.offsetMax = new Vector2(0f, 0f);
            rectTransform.localScale = new Vector3(1, 1, 1);
        }

		private bool CanMoveInDirection (SwipeHandler.SwipeType swipeDirection)
		{
			// True only if the neighbouring index exists, and false for any other direction. With
			// 4 photos and currentId 3, forward checks 4 < 4 and fails.
			return ((swipeDirection == SwipeHandler.SwipeType.SwipeBack && currentId - 1 >= 0)
			        || (swipeDirection == SwipeHandler.SwipeType.SwipeForward && currentId + 1 < photosNames.Count()));
		}

		public void ThumbnailClick (int idThumbnail)
		{
			// Clicking the photo already shown, or clicking during a swipe, does nothing.
			if (currentId == idThumbnail)
				return;

			if (swipeHandler.IsSwiping() == true)
				return;

			SelectChild(idThumbnail);

			// the swipeHandler's method "ChangeContent" will refresh the top image (photoImage container) and second image (image inside photoImage container) passing "newPhotoImageTop" as parameter
			// photoImage is the "top image container", that is visible by the player during swiping
			LoadPhoto(idThumbnail, PhotoIndex.Current);
		    // The clicked photo is loaded into the Current slot before currentId changes, so the
		    // displayed image updates in one step.
		    GameObject newPhotoImageTop = CreateImageContent(PhotoIndex.Current);
			ResetGameObjectPosition(newPhotoImageTop.GetComponent<RectTransform>());
			swipeHandler.ChangeContent(SwipeHandler.SwipeType.SwipeNone, newPhotoImageTop.transform);

			// refresh the data for the other images
			currentId = idThumbnail;
			// Neighbours are reloaded only after currentId is updated, so they surround the
			// clicked photo.
			LoadPhoto(currentId - 1, PhotoIndex.Previous);
			LoadPhoto(currentId + 1, PhotoIndex.Next);
			imagesComponent[(int)PhotoIndex.Current].GetComponent<ImageLoaderComponent>().ImageUrl = photoPaths[(int)PhotoIndex.Current];
		}

	    public void SelectChild(int id)
	    {
	        currentIdChild = id;
	        galleryCarousel.SelectThumbnail(id);
	    }

		/// <summary>
		/// Prefers showing the following photo and falls back to the preceding one. With 3 photos
		/// and currentId 2, forward fails, so the candidate is 1.
		/// </summary>
		public void DeletePhoto()
		{
		    SwipeHandler.SwipeType candidateSwipeDirection;
		    int candidateId = currentId;

		    // Determine the swipe direction according to if the app is able to show the next, or the previous, photo
		    if (CanMoveInDirection(SwipeHandler.SwipeType.SwipeForward))
		    {
		        candidateSwipeDirection = SwipeHandler.SwipeType.SwipeForward;
		        candidateId++;
		    }
		    else if (CanMoveInDirection(SwipeHandler.SwipeType.SwipeBack))
		    {
		        candidateSwipeDirection = SwipeHandler.SwipeType.SwipeBack;
		        candidateId--;
		    }
		    else // show the empty state
		    {
		        // Deleting the only photo switches to the empty state and removes the file.
		        ShowEmptyGallery();
                PhotoManager.Instance.DeletePhotoOnDisk(photosNames[currentId]);
                return;
		    }

			// load the next or previous photo in the middle container (the container that moves according to swiping)
			LoadPhoto(candidateId, PhotoIndex.Current);

			// Must run before photosNames.RemoveAt, while currentId still matches the thumbnail
			// index.
			galleryCarousel.DeleteThumbnail(currentId);

		    PhotoManager.Instance.DeletePhotoOnDisk(photosNames[currentId]);
            photosNames.RemoveAt(currentId);

            // Going forward, currentId already points at the next photo once the list closes the
            // gap. Going back, it must drop by one: deleting index 2 of [0, 1, 2] leaves currentId
            // 1.
            if (candidateSwipeDirection == SwipeHandler.SwipeType.SwipeBack)
                currentId--;

            GameObject newPhotoImage = CreateImageContent(PhotoIndex.Current);
            swipeHandler.ChangeContent(candidateSwipeDirection, newPhotoImage.transform);
            // Makes the following OnEndingSwipe only refresh the neighbours around the new
            // currentId.
            swipeFromClick = true;

            currentIdChild = currentId;
		    galleryCarousel.SelectThumbnail(currentIdChild);
		}

		private void ShowEmptyGallery()
		{
			// Hides navigation and share controls and the carousel title background, leaving only
			// the empty-state view.
			EmptyState.SetActive(true);
			RightBtns.SetActive(false);
			BottomMenu.SetActive(false);
			galleryCarousel.TitleBackground.enabled = false;
		}

        private void OnPhotoSaved(string photoPath)
        {
            // Strips the save folder from the full path. A slot matches only if the result equals
            // the bare name LoadPhoto stored.
            string photoName = photoPath.Replace(PhotoManager.Instance.PathSave, string.Empty);

	        for (int i = 0; i < photoPaths.Length; i++)
	        {
	            if (photoName.Equals(photoPaths[i]))
	            {
	                photoPaths[i] = "file:///" + photoPath;
	                imagesComponent[i].GetComponent<ImageLoaderComponent>().ImageUrl = photoPaths[i];

	                // If the saved photo is the one on screen, the image inside BottomContainer is
	                // updated as well and the search stops there; otherwise the loop continues
	                // over the remaining slots.
	                if (photosNames[currentId] == photoName)
	                {
	                    swipeHandler.BottomContainer.transform.GetComponentInChildren<ImageLoaderComponent>().ImageUrl = photoPaths[i];
	                    break;
	                }
	            }
	        }
        }

		/// <summary>
		/// Share the selected photo
		/// </summary>
		public void ShareSelectedPhoto()
		{
			//Statistics
			Statistics.ShareAction("photo", photosNames[currentId], "PhotoBooth");

			// Outside the editor, sends an Android ACTION_SEND chooser with the current photo's
			// file URI and type image/png. The using blocks dispose each Java reference
			// afterwards.
			if (Application.isEditor == false)
			{
				using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
					{
						using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
						{
							using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent"))
							{
								intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
								intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriClass.CallStatic<AndroidJavaObject>("parse", "file:///" + Path.Combine(PhotoManager.Instance.PathSave, photosNames[currentId])));
								intentObject.Call<AndroidJavaObject>("setType", "image/png");
								unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity").Call("startActivity", intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, ""));
							}
						}
					}
				}
			}
		}

		public void ToggleButtonsInteractionState(bool interactable)
		{
            // GetComponentsInChildren with no argument skips inactive children, so buttons on
            // hidden objects keep their state.
            foreach (Button btn in RightBtns.GetComponentsInChildren<Button>())
            {
                btn.interactable = interactable;
            }

            foreach (Button btn in ValidationHUD.GetComponentsInChildren<Button>())
            {
                btn.interactable = interactable;
            }
        }
	}
}
