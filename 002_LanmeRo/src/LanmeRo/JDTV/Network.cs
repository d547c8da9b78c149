/*
 * Fetches the carousel through OnlineEngine and serves category and item models from it.
 * GetCategories caches the carousel JSON in _carousel and converts its categories array.
 * GetModelsFromCategory slices items out of that cached copy, so a GetCategories call must have
 * succeeded first. GetJDTVModelsList chooses between refetching and reusing the cache, and success
 * or error callbacks may be null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using uPromise;

namespace LanmeRo.JDTV
{
    public class Network : MonoBehaviour
    {
        public static Network Instance = null;

        public delegate void OnError();
        public delegate void OnGetModelListSuccess<T>(List<T> models);
        
        private LightJSON.JSON _carousel;

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError ("JDTV.Network should be instantiate once");
            }
            Instance = this;
        }

        private string FormatJDTVModelListURL(int lastId, string category)
        {
            return
                "http://203.0.113.10/jdtv/service.php" +
                "?lastId=" + lastId +
                "&category=" + category;
        }

        public void GetCategories(OnGetModelListSuccess<CategoryModel> onSuccess, OnError onError)
        {
            OnlineEngine.Carousel.QueryCarousel("/jdtv-companion-app")
            .Then(carousel =>
            {
                _carousel = carousel;
                // The counter is captured by the ConvertAll lambda, so categories get indices 0,
                // 1, 2 and so on in array order.
                int categoryIndex = 0;
                var categoryModels = _carousel.GetFieldAsArray("categories").ConvertAll(
                    categoryJson => CategoryModel.CreateFromJSON(categoryJson, categoryIndex++));
                if (onSuccess != null)
                {
                    onSuccess(categoryModels);
                }
            })
            .Fail(() =>
            {
                // Clearing the cache after a failure makes any later GetModelsFromCategory call
                // throw until a fetch succeeds.
                _carousel = null;
                if (onError != null)
                {
                    onError();
                }
            });
        }
        public void GetJDTVModelsList(int lastId, string category, OnGetModelListSuccess<JDTVModel> onSuccess, OnError onError, bool requestFromServer)
        {

            if (requestFromServer)
            {
                GetCategories(
                    categories =>
                    {
                        List<JDTVModel> results = GetModelsFromCategory(lastId, category);
                        if (onSuccess != null)
                        {
                            onSuccess(results);
                        }
                    }, onError);
            }
            else
            {
                List<JDTVModel> results = GetModelsFromCategory(lastId, category);
                if (onSuccess != null)
                {
                    onSuccess(results);
                }
            }
        }

        private List<JDTVModel> GetModelsFromCategory(int lastId, string category)
        {
            // category is parsed as an integer index into the categories array; for example "2"
            // selects the third category.
            var categoryJson = _carousel.GetFieldAsArray("categories")[int.Parse(category)];
            int itemIndex = 0;
            
            // A lastId of 0 or below starts at the first item, and lastId 4 starts at index 5. A
            // start beyond the item count makes GetRange throw.
            int firstIdToRetrieve = lastId <= 0 ? 0 : lastId + 1;

            var itemArray = categoryJson.GetFieldAsArray("items");
            // Ids are assigned in Select before Where filters, so dropping items with a null
            // TrackName leaves gaps. For example, starting at index 5 with item 6 dropped, the
            // results carry ids 5 and 7.
            var filteredItems = itemArray.GetRange(firstIdToRetrieve, itemArray.Count - firstIdToRetrieve)
                .Select(itemJson => JDTVModel.CreateFromJSON(itemJson, firstIdToRetrieve + itemIndex++))
                .Where((item) => item.TrackName != null).ToList();

            return filteredItems;
        }
    }
}
