/*
 * Keeps a vertical list of video items for the current category in step with scrolling. Network
 * results reach OnGetModelListSuccess, become the cache and go to RefreshItemList, which clears
 * all items and adds new ones at the top or bottom according to _requestDirection, so each request
 * must set that first. Scroll changes drive pull-to-refresh past the top edge and
 * ManageItemCaching, which hides item content outside a window of rows. Sibling order among the
 * children serves as row order.
 */
using LanmeRo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{

namespace JDTV
{

public class ItemListController : MonoBehaviour {

	public int FIRST_ITEM_CACHE_INDEX = -2;
	public int LAST_ITEM_CACHE_INDEX = 4;
	public const int INVALID_ITEM_ID = -1;
	public GameObject JDTVItemPrefab;
	public Text EmptyCategoryText;
	public GameObject RefreshImg;

	RectTransform _rect;
	StretchScrollState _stretchState;
	ScrollDirection _requestDirection = ScrollDirection.None;

	/// <summary>
	/// [0] marks the top request area and [1] the bottom; a marked area blocks another request
	/// until the scroll leaves it, and the top starts marked, so no upward request fires until the
	/// list has been scrolled away from the top.
	/// </summary>
	bool[] _isInTriggerRequestArea = new bool[] { true, false };
	bool _requestSent;
	float _previousScrollValue;
	List<JDTVModel> _cacheModels;
	bool _isRefreshing;

	float _jdtvItemHeight = 0f;
	int _firstVisibleItem;
	RectTransform _contentTransform;
	

	void Awake()
	{
		_rect = GetComponent<RectTransform>();
		_cacheModels = new List<JDTVModel>();
	}

	void Start()
	{
		_contentTransform = GetComponent<RectTransform>();
		RequestModels(ScrollDirection.Down);
	}

	/// <summary>
	/// Flags a pending request and asks Network for the current category's models with
	/// OnGetModelListSuccess as the callback; in the code here only pull-to-refresh passes
	/// requestFromServer as true.
	/// </summary>
	void RequestModels(ScrollDirection _direction, bool requestFromServer = false)
	{
		if (_direction == ScrollDirection.None)
		{
			Debug.LogError("Cannot handle none direction");
			return;
		}

		_requestDirection = _direction;
		int id = 0;
		_requestSent = true;
		Network.Instance.GetJDTVModelsList(id * (_direction == ScrollDirection.Up ? -1 : 1), JDTVScreenController.Instance.GetCurrentCategory().Id ,OnGetModelListSuccess, null, requestFromServer);
	}

	/// <summary>
	/// Finds the edge item (last for Down, first for Up) in the cache and shows up to
	/// NB_MODELS_FROM_CACHE_PER_REQUEST cached models beyond it. If that id isn't cached or nothing
	/// lies beyond it, it asks the network instead; with no items shown, or an edge id below 1, it
	/// does nothing.
	/// </summary>
	void RequestModelsInCacheOrOnServer(ScrollDirection direction)
	{
		if (direction == ScrollDirection.None)
		{
			Debug.LogError("Cannot request model. The given direction is not handled");
			return;
		}

		int lastId = GetLastSpawnedItemId(direction);

		if (lastId > 0)
		{
			bool requestFromServer = true;

			for (int i = 0; i < _cacheModels.Count; i++)
			{
				JDTVModel model = _cacheModels[i];

				if (model.Id == lastId)
				{
					_requestDirection = direction;

					if (direction == ScrollDirection.Down)
					{
						// Down takes at most 5 cached models just after the last shown one.
						int range = Mathf.Min(Config.NB_MODELS_FROM_CACHE_PER_REQUEST, _cacheModels.Count - i - 1);

						if (range > 0)
						{
							requestFromServer = false;
							List<JDTVModel> subModels = _cacheModels.GetRange(i + 1, range);
							StartCoroutine(RefreshItemList(subModels));
						}
					}
					else if (direction == ScrollDirection.Up)
					{
						int range = Mathf.Min(i, Config.NB_MODELS_FROM_CACHE_PER_REQUEST);
						if (range > 0)
						{
							requestFromServer = false;
							List<JDTVModel> subModels = _cacheModels.GetRange(i - range, range);
							StartCoroutine(RefreshItemList(subModels));
						}
					}
					break;
				}
			}

			if (requestFromServer)
			{
				RequestModels(direction);
			}
		}
	}

	void OnGetModelListSuccess(List<JDTVModel> models)
	{
		if (RefreshImg.activeSelf)
		{
			RefreshImg.SetActive(false);
		}

		_cacheModels = models;
		StartCoroutine(RefreshItemList(models));
	}

	IEnumerator RefreshItemList(List<JDTVModel> models)
	{
		RemoveAllItems();
		// Destroy is deferred to the end of the frame, so waiting lets the old children leave the
		// hierarchy before new ones are added and indexed.
		yield return new WaitForEndOfFrame();

		//check if category is empty
		if (models.Count == 0)
		{
			EmptyCategoryText.enabled = true;
			string emptyMsg = JDTVScreenController.Instance.GetCurrentCategory().EmptyText;
			if (!string.IsNullOrEmpty(emptyMsg))
			{
				EmptyCategoryText.text = emptyMsg;
			}
		} else
		{
			EmptyCategoryText.enabled = false;
			switch (_requestDirection)
			{
				case ScrollDirection.Up:
					StartCoroutine(AddItemToTop(models));
					break;
				case ScrollDirection.Down:
					StartCoroutine(AddItemToBottom(models));
					break;
				default:
					Debug.LogError("Scroll direction is not handled");
					break;
			}
		}

		// Both flags clear once the add coroutine has started, not once it has finished, so a new
		// request can begin while items are still being added.
		_requestSent = false;
		_isRefreshing = false;
	}

	/// <summary>
	/// Adds models on the requested side and trims the other end to Config.MAX_MODELS_IN_CACHE:
	/// with 18 cached, 5 new and a cap of 20, Up drops the last 3 and then inserts the 5 at the
	/// front.
	/// </summary>
	void AddModelsInCache(List<JDTVModel> models)
	{
		switch (_requestDirection)
		{
			case ScrollDirection.Up:
				int newCount = _cacheModels.Count + models.Count;
				if (newCount > Config.MAX_MODELS_IN_CACHE)
				{
					int range = newCount - Config.MAX_MODELS_IN_CACHE;
					_cacheModels.RemoveRange(_cacheModels.Count - range, range);
				}
				_cacheModels.InsertRange(0, models);
				break;
			case ScrollDirection.Down:
				int newCount2 = _cacheModels.Count + models.Count;
				if (newCount2 > Config.MAX_MODELS_IN_CACHE)
				{
					int range = newCount2 - Config.MAX_MODELS_IN_CACHE;
					_cacheModels.RemoveRange(0, range);
				}
				_cacheModels.AddRange(models);
				break;
			default:
				Debug.LogError("Scroll direction is not handled");
				break;
		}
	}

	/// <summary>
	/// Inserts new items as the first siblings, in model order. needShift is true when the new
	/// items outnumber the free rows above the current first item; then every active item is
	/// renumbered from 0 and marked unplaced so JDTVLayoutGroup positions them again. Example: a
	/// first ItemIndex of 5 with 3 models gives rows 0 to 2 and no shift, while 6 models force a
	/// shift.
	/// </summary>
	IEnumerator AddItemToTop(List<JDTVModel> models)
	{
		int i = 0;

		bool needShift = false;
		if (transform.childCount > 0)
		{
			Transform first = transform.GetChild(0);
			JDTVLayoutElement element = first.GetComponent<JDTVLayoutElement>();
			needShift = models.Count > element.ItemIndex;
		}

		foreach (JDTVModel model in models)
		{
			GameObject go = CreateItem(model);
			go.transform.SetSiblingIndex(i);
			if (!needShift)
			{
				go.GetComponent<JDTVLayoutElement>().ItemIndex = i;
			}
			i++;
		}

		if (needShift)
		{
			JDTVLayoutElement[] elements = GetComponentsInChildren<JDTVLayoutElement>(false);
			i = 0;
			foreach (JDTVLayoutElement element in elements)
			{
				element.ItemIndex = i;
				element.Placed = false;
				i++;
			}
		}
		yield return null;
	}

	/// <summary>
	/// Appends items with ItemIndex counting from 0 and hides the content of those past
	/// LAST_ITEM_CACHE_INDEX, matching the caching window. The first three items appear in one
	/// frame, and each later item follows a 0.1 s pause.
	/// </summary>
	IEnumerator AddItemToBottom(List<JDTVModel> models)
	{
		int lastItemIndex = 0;
		foreach (JDTVModel model in models)
		{
			GameObject go = CreateItem(model);
			go.GetComponent<JDTVLayoutElement>().ItemIndex = lastItemIndex;

			if(lastItemIndex > LAST_ITEM_CACHE_INDEX)
			{
				go.transform.GetChild(0).gameObject.SetActive(false);
			}
			lastItemIndex++;
			if (lastItemIndex > 2)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	GameObject CreateItem(JDTVModel model)
	{

		GameObject itemPrefab = JDTVScreenController.Instance.GetItemPrefabByType(model.VideoType);
		if (itemPrefab != null)
		{
			GameObject go = Instantiate(itemPrefab);
			go.transform.SetParent(transform, false);
			ItemUI item = go.GetComponent<ItemUI>();
			item.Model = model;
			item.Refresh();
			return go;
		}
		return null;
	}

	int GetLastSpawnedItemId(ScrollDirection _direction)
	{
		List<ItemUI> items = new List<ItemUI>();
		GetComponentsInChildren<ItemUI>(items);

		if (items.Count > 0)
		{
			switch (_direction)
			{
				case ScrollDirection.Up:
					return items[0].Model.Id;
				case ScrollDirection.Down:
					return items[items.Count - 1].Model.Id;
				default:
					Debug.LogError("This direction is not handled");
					break;
			}
		}
		return INVALID_ITEM_ID;
	}

	public void OnScrollValueChanged(Vector2 scrollValue)
	{	
		CheckPullToRefresh(scrollValue);		

		ManageItemCaching();
		_previousScrollValue = scrollValue.y;

		// The row pitch is measured once from the first child, matching the step JDTVLayoutGroup
		// uses; ManageItemCaching has already returned early on the call that measures it.
		if (_jdtvItemHeight == 0 && transform.childCount>0)
		{
			_jdtvItemHeight = transform.GetChild(0).GetComponent<RectTransform>().rect.height + GetComponent<JDTVLayoutGroup>().padding.bottom;
		}
	}

	/// <summary>
	/// Detects a pull past the top (y at or above 1) and refreshes on release. The stretch is
	/// converted to pixels from this rect's height: y = 1.08 with a height of 1000 gives 80. The
	/// state goes to ExceedRefreshThreshold when the stretch passes the refresh threshold, fires
	/// once it drops back below that threshold, and returns to None only under the ignore
	/// threshold, so one pull fires one refresh.
	/// </summary>
	void CheckPullToRefresh(Vector2 scrollValue)
	{
		if (scrollValue.y >= 1)
		{
			if (scrollValue.y > 1.001 && !RefreshImg.activeSelf)
			{
				RefreshImg.SetActive(true);
			}

			float stretchValue = (scrollValue.y - 1);
			float scrollStretch = (_rect.sizeDelta.y * stretchValue);

			switch (_stretchState)
			{
				case StretchScrollState.None:
					if (scrollStretch > Config.ELASTIC_STRETCH_THRESHOLD_TO_FORCE_REFRESH)
					{
						_stretchState = StretchScrollState.ExceedRefreshThreshold;
					}
					break;
				case StretchScrollState.ExceedRefreshThreshold:
					if (scrollStretch < Config.ELASTIC_STRETCH_THRESHOLD_TO_FORCE_REFRESH)
					{
						_stretchState = StretchScrollState.StretchEnding;

						if (scrollValue.y >= 1 && !_isRefreshing)
						{
							// Items of the old list still being added stop with it.
							StopAllCoroutines();
							RemoveAllItems();
							RequestModels(ScrollDirection.Up, true);
							_isRefreshing = true;
						}
					}
					break;
				case StretchScrollState.StretchEnding:
					if (scrollStretch < Config.ELASTIC_STRETCH_THRESHOLD_TO_IGNORE_SCROLL_MOVING)
					{
						_stretchState = StretchScrollState.None;
					}
					break;
			}

		}
		else
		{
			if (RefreshImg.activeSelf)
			{
				RefreshImg.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Moving down (y falling) below threshold[1] requests Down and marks the bottom area; moving
	/// up above threshold[0] requests Up and marks the top area. A marked area is cleared only when
	/// the scroll moves back out past its threshold, and nothing is requested while a request is
	/// pending.
	/// </summary>
	void CheckTriggerRequestArea(Vector2 scrollValue)
	{
		if (_isInTriggerRequestArea[1])
		{
			if (_previousScrollValue < scrollValue.y && scrollValue.y >= Config.SCROLL_THRESHOLD_BEFORE_NEW_REQUEST[1])
			{
				_isInTriggerRequestArea[1] = false;
			}
		}
		else if (_isInTriggerRequestArea[0])
		{
			if (_previousScrollValue > scrollValue.y && scrollValue.y <= Config.SCROLL_THRESHOLD_BEFORE_NEW_REQUEST[0])
			{
				_isInTriggerRequestArea[0] = false;
			}
		}
		else if (!_requestSent)
		{
			if (_previousScrollValue > scrollValue.y)
			{
				if (scrollValue.y < Config.SCROLL_THRESHOLD_BEFORE_NEW_REQUEST[1])
				{
					_isInTriggerRequestArea[1] = true;
					RequestModelsInCacheOrOnServer(ScrollDirection.Down);
				}
			}
			else if (_previousScrollValue < scrollValue.y)
			{
				if (scrollValue.y > Config.SCROLL_THRESHOLD_BEFORE_NEW_REQUEST[0])
				{
					_isInTriggerRequestArea[0] = true;
					RequestModelsInCacheOrOnServer(ScrollDirection.Up);
				}
			}
		}
	}

	/// <summary>
	/// Destroys items so that the items on screen plus the incoming ones stay within
	/// Config.MAX_JDTV_ITEM_BEFORE_CLEAN, taking them from the top for Down and from the bottom
	/// otherwise. Example: 25 items, 5 new and a cap of 20 give 10 to remove; Down destroys items 0
	/// to 9, and Up destroys 24 down to 15.
	/// </summary>
	void CheckNeedRemoveOldItems(int nbNewItems)
	{
		List<ItemUI> items = new List<ItemUI>();
		GetComponentsInChildren<ItemUI>(items);

		if (items.Count == 0)
			return;

		int nbItemInSession = items.Count + nbNewItems;
		if (nbItemInSession > Config.MAX_JDTV_ITEM_BEFORE_CLEAN)
		{
			int nbItemToRemove = nbItemInSession - Config.MAX_JDTV_ITEM_BEFORE_CLEAN;

			if (nbItemToRemove > items.Count)
				nbItemToRemove = items.Count;

			if (_requestDirection == ScrollDirection.Down)
			{
				for (int i = 0; i < nbItemToRemove; i++)
				{
					Destroy(items[i].gameObject);
				}
			}
			else
			{
				for (int i = items.Count - 1; i > items.Count - nbItemToRemove - 1; i--)
				{
					Destroy(items[i].gameObject);
				}
			}
		}
	}

	void RemoveAllItems()
	{
		List<ItemUI> items = new List<ItemUI>();
		GetComponentsInChildren<ItemUI>(items);
		for (int i = 0; i < items.Count; i++)
		{
			Destroy(items[i].gameObject);
		}
	}

	enum ScrollDirection
	{
		Up,
		Down,
		None
	}

	enum StretchScrollState
	{
		None,			//no info yet
		ExceedRefreshThreshold,     //refresh not yet triggered, item is still stretching
		StretchEnding,			//refresh is triggered but list is still stretching
	}

	/// <summary>
	/// Steps _firstVisibleItem toward the row at the content's current offset and toggles the first
	/// child of the items entering and leaving the window. Going down to row r activates r + LAST
	/// and deactivates r + FIRST; going up to r deactivates r + LAST + 1 and activates r + FIRST +
	/// 1. With -2 and 4, stepping from 2 to 3 activates row 7 and deactivates row 1.
	/// </summary>
	private void ManageItemCaching()
	{
		if(_jdtvItemHeight == 0)
		{
			return;
		}

		int firstIndexInContentRange = (int)(_contentTransform.localPosition.y / _jdtvItemHeight);
		// A scroll of several rows is taken one row at a time.
		while (firstIndexInContentRange != _firstVisibleItem)
		{
			bool downScroll = (firstIndexInContentRange > _firstVisibleItem);
			int downIndex = (downScroll ? 0 : 1);
			int rowIndex = _firstVisibleItem + (downScroll ? 1 : -1);

			if(rowIndex + LAST_ITEM_CACHE_INDEX + downIndex <  transform.childCount)
			{
				transform.GetChild(rowIndex + LAST_ITEM_CACHE_INDEX + downIndex).GetChild(0).gameObject.SetActive(downScroll);
			}

			if (rowIndex + FIRST_ITEM_CACHE_INDEX + downIndex >= 0)
			{
				transform.GetChild(rowIndex + FIRST_ITEM_CACHE_INDEX + downIndex).GetChild(0).gameObject.SetActive(!downScroll);
			}

			_firstVisibleItem = rowIndex;

		}
	}
}

}

}
