/*
 * Drives a tabbed screen of content categories. On Start it asks Network for the category list,
 * builds one tab button per category and selects the first. Selecting a tab creates a fresh list
 * and hands it to the child SwipeHandler, with a direction taken from the old and new indices;
 * when the swipe ends, the outgoing content is destroyed and the tab states are reset. Per-tab
 * refresh flags make a tab refetch categories the next time it is chosen, and a one-second lockout
 * drops rapid repeat taps. The fullscreen flag lets back navigation close fullscreen playback
 * before leaving the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using LanmeRo.MediaPlayer;

namespace LanmeRo.JDTV
{

    public class JDTVScreenController : MonoBehaviour
    {
        /// <summary>
        /// Pairs a category's model with its tab button. Entries are kept in tab order, so a list
        /// index is also a tab index.
        /// </summary>
        private class CategoryData
        {
            public CategoryModel Model;
            public Button Button;
        }

        /// <summary>
        /// Set in Awake; a second instance logs an error but still replaces the first.
        /// </summary>
        public static JDTVScreenController Instance = null;

        /// <summary>
        /// The index of the currently selected tab
        /// </summary>
        public int CurrentCategoryIndex { get; private set; }

        /// <summary>
        /// Marks that no tab has been shown yet, which makes DisplayCategoryFromClick use SwipeNone
        /// for the first display.
        /// </summary>
        private const int INVALID_CATEGORY_INDEX = -1;

        public GameObject ListPrefab;

        public GameObject AutodanceItemPrefab;
        public GameObject CategoryPrefab;
        public GameObject CategoriesContainer;
        public GameObject HiddenContents;

        public float ScreenWidth;

        private List<CategoryData> categoryData = new List<CategoryData>();
        /// <summary>
        /// Runs parallel to categoryData: entry i says whether tab i must refetch categories before
        /// it is shown next.
        /// </summary>
        private List<bool> categoryDataNeedsRefresh = new List<bool>();
        private SwipeHandler _swipeHandler;
        /// <summary>
        /// True for one second after an accepted tab selection; while it is set, further selections
        /// are ignored.
        /// </summary>
        private bool categoryJustClicked;

        // are we in fullScreen mode
        private bool isInFullScreenMode;

        // if we are in fullscreen mode the player that is in this mode
        private Player currentPlayer;

        //-------------------------------------------------------------------------------------------
        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("JDTV.Network should be instantiate once");
            }
            Instance = this;

            // A SwipeHandler must exist in this object's hierarchy, otherwise the subscriptions
            // below throw.
            _swipeHandler = GetComponentInChildren<SwipeHandler>();
            _swipeHandler.OnStartSwipe += OnStartSwipe;
            _swipeHandler.OnEndedSwipe += OnEndedSwipe;
            // FullScreenController.Instance must already exist when this Awake runs.
            FullScreenController.Instance.OnFullScreenCallBack += OnFullScreen;

            Statistics.LaunchJdtvSession();
        }

        //-------------------------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Mirrors the subscriptions made in Awake, so the swipe handler and the fullscreen
            // controller stop calling into this destroyed object.
            _swipeHandler.OnStartSwipe -= OnStartSwipe;
            _swipeHandler.OnEndedSwipe -= OnEndedSwipe;
            FullScreenController.Instance.OnFullScreenCallBack -= OnFullScreen;

            Statistics.CloseJdtvSeesion();
        }

        //-------------------------------------------------------------------------------------------
        private void OnStartSwipe(SwipeHandler.SwipeType Swipe, ref bool CanMove, Transform parent)
        {
            // Every swipe start gets CanMove set to false, whatever its type or parent.
            CanMove = false;
        }

        private void DisplayRefreshedCategoryFromSwipe(GameObject tempContent, int currentCategoryIndex)
        {
            Transform contentTransform = tempContent.transform.parent;
            Transform categoryTransform = contentTransform.GetChild(tempContent.transform.GetSiblingIndex());            
            categoryTransform.DetachChildren();
            Destroy(tempContent);

            GameObject newContent = Instantiate(ListPrefab);
            newContent.transform.SetParent(contentTransform, false);
        }


        private void OnEndedSwipe(SwipeHandler.SwipeType swipeDirection, Transform objectToDispose)
        {
            // A null transform is skipped; otherwise the whole GameObject of the outgoing content
            // is destroyed.
            if (objectToDispose != null)
            {
                Destroy(objectToDispose.gameObject);
            }

            SetButtonsUI(CurrentCategoryIndex);

            // Re-enables every tab except the current one, so the shown tab stays unclickable
            // until another tab is chosen.
            for (int i = 0; i < categoryData.Count; ++i)
            {
                categoryData[i].Button.interactable = i == CurrentCategoryIndex ? false : true;
            }
        }

        private void Start()
        {
            ScreenWidth = ScreenModel.width;

            // Set before the request so that the first selection counts as an initial display with
            // no swipe direction.
            CurrentCategoryIndex = INVALID_CATEGORY_INDEX;

            RequestCategories();
        }

        public GameObject GetItemPrefabByType(string type)
        {
            // Three content types share the autodance item prefab. Any other type logs an error
            // and returns null, which callers must handle.
            switch (type)
            {
                case "autodance":
                case "valdemexVideos":
                case "dancemachine":
                {
                    return AutodanceItemPrefab;
                }
                default:
                {
                    Debug.LogError("JDTV item prefab is not set for the type " + type);
                    return null;
                }
            }
        }

        //-------------------------------------------------------------------------------------------

        private void RequestCategories()
        {
            Network.Instance.GetCategories(OnCategoriesRequestSuccess, OnCategoriesRequestError);
        }

        //-------------------------------------------------------------------------------------------
        private void DisableCategoryButton(int categoryIndex)
        {
            for (int i = 0; i < categoryData.Count; ++i)
                categoryData[i].Button.interactable = i != categoryIndex ? true : false;
        }

        //-------------------------------------------------------------------------------------------
        /// <summary>
        /// When a tab is select this function is called from an Unity event system
        /// </summary>
        /// <param name="categoryIndex">The index of the category</param>
        public void OnCategorySelected(int categoryIndex)
        {
            // Debounce: the first tap sets the flag and starts a coroutine that clears it after
            // one second. Taps during that window return here and are dropped, not queued.
            if (!categoryJustClicked)
            {
                categoryJustClicked = true;
                StartCoroutine(UnblockCategoryClickAfterDelay());
            }
            else
            {
                return;
            }

            // Keeps the chosen tab non-interactable, including while a refetch may still be
            // pending.
            DisableCategoryButton(categoryIndex);

            // A flagged tab refetches categories first. All flags are reset to false before the
            // request, so other flagged tabs will not refetch on their own later.
            if (categoryDataNeedsRefresh[categoryIndex])
            {
                categoryDataNeedsRefresh = new List<bool>();
                for (int i = 0; i < categoryData.Count; i++)
                {
                    categoryDataNeedsRefresh.Add(false);
                }

                // The fetched list is ignored. The refetch still matters because Network stores
                // the new carousel before it invokes this callback, so later reads of that cache
                // see fresh data.
                Network.Instance.GetCategories(
                        categories => DisplayCategoryFromClick(categoryIndex),
                        OnCategoriesRequestError);
            }
            else
            {
                DisplayCategoryFromClick(categoryIndex);
            }
            
        }

        private void DisplayCategoryFromClick(int categoryIndex)
        {
            // A new list instance is created for every selection, even when the already shown tab
            // is selected again.
            GameObject tempContent = Instantiate(ListPrefab);
            if (tempContent == null)
            {
                Debug.LogError("Cannot display the tab content because it is null.");
                return;
            }

            SwipeHandler.SwipeType swipeType = SwipeHandler.SwipeType.SwipeNone;

            // Direction example: moving from tab 2 to tab 0 gives SwipeBack, and from 0 to 2 gives
            // SwipeForward. The first display, or reselecting the current tab, keeps SwipeNone.
            if (CurrentCategoryIndex != INVALID_CATEGORY_INDEX)
            {
                if (categoryIndex < CurrentCategoryIndex)
                {
                    swipeType = SwipeHandler.SwipeType.SwipeBack;
                }
                else if (CurrentCategoryIndex < categoryIndex)
                {
                    swipeType = SwipeHandler.SwipeType.SwipeForward;
                }
            }



            _swipeHandler.ChangeContent(swipeType, tempContent.transform);
            // Updated only after ChangeContent is called, so anything the handler runs
            // synchronously still sees the previous index.
            CurrentCategoryIndex = categoryIndex;
            SetButtonsUI(CurrentCategoryIndex);
        }

        //-------------------------------------------------------------------------------------------
        private void SetButtonsUI(int activatedCategoryIndex)
        {
            // Marks only the tab at activatedCategoryIndex as selected; each tab button must carry
            // a CategoryUI component.
            for (int i = 0; i < categoryData.Count; i++)
            {
                categoryData[i].Button.GetComponent<CategoryUI>().SetSelectedState(i == activatedCategoryIndex);
            }
        }

        //-------------------------------------------------------------------------------------------
        private IEnumerator UnblockCategoryClickAfterDelay()
        {
            // Length of the tap lockout used by OnCategorySelected.
            yield return new WaitForSeconds(1.0f);
            categoryJustClicked = false;
        }

        //-------------------------------------------------------------------------------------------
        private void OnCategoriesRequestSuccess(List<CategoryModel> categories)
        {
            CreateCategories(categories);

            // Indexing element 0 assumes the fetch returned at least one category; an empty list
            // throws here.
            categoryData[0].Button.GetComponent<CategoryUI>().SetSelectedState(true);
            // Goes through the normal selection path, which starts the tap lockout and shows tab 0
            // with SwipeNone.
            OnCategorySelected(0);
        }
        
        //-------------------------------------------------------------------------------------------
        private void OnCategoriesRequestError()
        {
            // On failure, shows the network error popup and then switches to the landing screen.
            var popup = UIBuilderScript.Instance.BuildNetworkErrorPopup();
            UIManagerScript.Instance.DisplayAppPopupScreen(popup, 3.0f, false);
            var landingScreen = UIBuilderScript.Instance.BuildLandingScreen();
            UIManagerScript.Instance.DisplayUIScreen(landingScreen, false);
        }
        
        //-------------------------------------------------------------------------------------------
        private void CreateCategories(List<CategoryModel> categories)
        {
            // Each category gets a tab whose TabIndex equals its list position, plus a false
            // refresh flag. This keeps categoryData, categoryDataNeedsRefresh and the tab indices
            // aligned.
            for (int i = 0; i < categories.Count; ++i)
            {
                GameObject tabItem = Instantiate(CategoryPrefab);
                tabItem.transform.SetParent(CategoriesContainer.transform, false);

                var categoryUI = tabItem.GetComponent<CategoryUI>();
                categoryUI.Model = categories[i];
                categoryUI.TabIndex = i;
                categoryUI.Refresh();
                
                CategoryData data = new CategoryData();
                data.Model = categoryUI.Model;
                data.Button = tabItem.GetComponent<Button>();
                categoryData.Add(data);
                categoryDataNeedsRefresh.Add(false);
            }
        }

        //-------------------------------------------------------------------------------------------
        public CategoryModel GetCurrentCategory()
        {
            // Valid only after a tab has been displayed; while CurrentCategoryIndex is -1 the list
            // indexer throws.
            return categoryData[CurrentCategoryIndex].Model;
        }

        //-------------------------------------------------------------------------------------------
        public void OnQuitButtonClicked()
        {
            UIManagerScript.Instance.DisplayLanding();
            UIManagerScript.Instance._jdtvScreenOpened = false;
        }

        //-------------------------------------------------------------------------------------------
        public void OnBack()
        {
            // Back first leaves fullscreen by hiding the Player found under the fullscreen
            // controller; only outside fullscreen does it quit to the landing screen.
            if (isInFullScreenMode)
            {
                FullScreenController.Instance.Hide(FullScreenController.Instance.transform.GetComponentInChildren<LanmeRo.MediaPlayer.Player>());
            }
            else
            {
                OnQuitButtonClicked();
            }
        }

        /// <summary>
        /// CallBack to know if we are in fullcreen mode
        /// </summary>
        /// <param name="show"></param>
        /// <param name="player"></param>
        public void OnFullScreen(bool show, LanmeRo.MediaPlayer.Player player)
        {
            // Only the show flag is kept; the player argument is not stored.
            isInFullScreenMode = show;
        }

        public void CategoryNeedsRefresh()
        {
            // Flags the shown tab so that selecting it next time refetches categories. A tab must
            // already be displayed, because index -1 would throw.
            categoryDataNeedsRefresh[CurrentCategoryIndex] = true;
        }
    }
}
