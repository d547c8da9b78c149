namespace LanmeRo.Carousel
{
	using System.Collections.Generic;
	using LanmeRo.Misc;
	using UnityEngine;

	/// <summary>
	/// Lays out one line of carousel entries around the focused one. The root scroller's entries
	/// are rows: each row view carries its own scroller for the row's items. The actions
	/// scroller's entries are actions. Item and action views carry an AbstractItemScript.
	/// </summary>
	public class CarouselScroller : MonoBehaviour
	{
		// Needed references
		public GameObject itemPrefab;

		// Offset from one entry to the next; the focused entry sits at the scroller's origin.
		public Vector2 itemOffset = new Vector2(300f, 0f);

		private List<object> _itemsModel = new List<object>();
		private List<GameObject> _items = new List<GameObject>();
		private int _focusedItem = -1;

		// Set on a row's scroller: the root scroller and the row's index in it.
		private CarouselScroller _rowsScroller;
		private int _rowIndex;

		//
		// - PUBLIC METHODS --------------------------------------------------------------------------------------------
		//

		public void AddItem(object model)
		{
			GameObject item = Instantiate(itemPrefab);
			item.transform.SetParent(transform, false);

			RowModel row = model as RowModel;
			if (row != null)
			{
				CarouselScroller itemsScroller = item.GetComponent<CarouselScroller>();
				itemsScroller._rowsScroller = this;
				itemsScroller._rowIndex = _items.Count;
				row.Items.ForEach(itemsScroller.AddItem);
			}
			else
			{
				item.GetComponent<AbstractItemScript>().SetModel(model, _items.Count);
			}

			_itemsModel.Add(model);
			_items.Add(item);
			Layout();
		}

		public void ResetItemsModel()
		{
			_items.ForEach(Destroy);
			_items.Clear();
			_itemsModel.Clear();
			_focusedItem = -1;
		}

		/// <summary>
		/// -1 while nothing is focused. A row's scroller also answers -1 while another row has the
		/// focus, so a tap there moves the focus instead of validating.
		/// </summary>
		public int GetFocusedItem()
		{
			if (_rowsScroller != null && _rowsScroller._focusedItem != _rowIndex)
			{
				return -1;
			}
			return _focusedItem;
		}

		/// <summary>
		/// On a row's scroller, the whole carousel moves to that row.
		/// </summary>
		public void FocusItem(int index)
		{
			if (_rowsScroller != null)
			{
				_rowsScroller.FocusItem(_rowIndex, index);
			}
			else
			{
				Focus(index);
			}
		}

		/// <summary>
		/// Focuses a row and the item in it. Focusing tells the entries' OnFocus only; the console
		/// hears of it through TriggerOnFocusActivity.
		/// </summary>
		public void FocusItem(int row, int item)
		{
			Focus(row);
			if (row >= 0 && row < _items.Count)
			{
				ItemsScroller(row).Focus(item);
			}
		}

		/// <summary>
		/// For rows: the row's activity when the carousel's focused row changes, then the item's,
		/// then the carousel gets the new cell and its actions. For actions: the action's activity.
		/// </summary>
		public void TriggerOnFocusActivity()
		{
			if (_rowsScroller != null)
			{
				_rowsScroller.TriggerOnFocusActivity();
				return;
			}

			RowModel row = _itemsModel[_focusedItem] as RowModel;
			if (row == null)
			{
				ItemScript(_focusedItem).TriggerOnFocusActivity();
				return;
			}

			Carousel carousel = GetComponentInParent<Carousel>();
			CarouselScroller itemsScroller = ItemsScroller(_focusedItem);
			int item = itemsScroller._focusedItem;
			if (row.RowListener != null && carousel.focusedRow != _focusedItem)
			{
				row.RowListener.TriggerOnFocusActivity();
			}
			itemsScroller.ItemScript(item).TriggerOnFocusActivity();
			carousel.onFocusActivityTriggered(_focusedItem, item, row.Items[item].Actions);
		}

		//
		// - PRIVATE METHODS -------------------------------------------------------------------------------------------
		//

		/// <summary>
		/// Out-of-range indexes are brought to the nearest entry. A row tells its listener and the
		/// category label only when the focus moves to it; an item or action is told every time.
		/// </summary>
		private void Focus(int index)
		{
			if (_items.Count == 0)
			{
				return;
			}

			index = Mathf.Clamp(index, 0, _items.Count - 1);
			bool moved = index != _focusedItem;
			_focusedItem = index;
			Layout();

			RowModel row = _itemsModel[index] as RowModel;
			if (row == null)
			{
				ItemScript(index).OnFocus();
			}
			else if (moved)
			{
				if (row.RowListener != null)
				{
					row.RowListener.OnFocus();
				}
				GetComponentInParent<Carousel>().UpdateFocusedCategoryName(row.Title);
			}
		}

		private void Layout()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				_items[i].transform.localPosition = itemOffset * (i - Mathf.Max(_focusedItem, 0));
			}
		}

		private AbstractItemScript ItemScript(int index)
		{
			return _items[index].GetComponent<AbstractItemScript>();
		}

		private CarouselScroller ItemsScroller(int row)
		{
			return _items[row].GetComponent<CarouselScroller>();
		}
	}
}
