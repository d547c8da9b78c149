namespace LanmeRo.Carousel
{
	using System.Collections;
	using LanmeRo.Graphics;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// View of one carousel item: title, image, lock and enabled state. The selected item scrolls
	/// a title that is wider than its frame.
	/// </summary>
	public class CarouselItemScript : Misc.AbstractItemScript
	{
		// Needed references
		public Text title;
		public ImageLoaderComponent image;
		public GameObject lockedIcon;
		public CarouselButton button;

		// Title scrolling speed, in canvas units per second
		public float scrollingSpeed = 50f;

		// Model
		private ItemModel _item;
		private int _itemIndex;

		private Coroutine _scrolling;
		private Vector2 _titlePosition;

		//
		// - PUBLIC METHODS --------------------------------------------------------------------------------------------
		//

		public override void SetModel(object model, int index)
		{
			_item = (ItemModel)model;
			_itemIndex = index;

			title.text = _item.Title;
			image.ImageUrl = _item.ImageURI;
			lockedIcon.SetActive(_item.IsLocked);
			// A disabled button takes no click, so the item can be neither focused nor validated
			// by a tap.
			if (_item.IsEnabled)
			{
				button.Enable();
			}
			else
			{
				button.Disable();
			}
		}

		public override void OnClick()
		{
			base.OnClick();

			CarouselScroller scroller = GetComponentInParent<CarouselScroller>();
			// Same rule as the actions: a tap on the focused item confirms the selected action, any
			// other tap moves the focus and reports it.
			if (scroller.GetFocusedItem() == _itemIndex)
			{
				GetComponentInParent<Carousel>().TriggerSelectedAction();
			}
			else
			{
				scroller.FocusItem(_itemIndex);
				scroller.TriggerOnFocusActivity();
			}
		}

		public override void OnFocus()
		{
			// The focused item is the selected (highlighted) button of the carousel.
			button.Select();

			if (_item.ItemListener != null)
			{
				_item.ItemListener.OnFocus();
			}
		}

		public override void TriggerOnFocusActivity()
		{
			if (_item.ItemListener != null)
			{
				_item.ItemListener.TriggerOnFocusActivity();
			}
		}

		public void StartScrolling()
		{
			StopScrolling();
			_scrolling = StartCoroutine(ScrollTitle());
		}

		public void StopScrolling()
		{
			if (_scrolling == null)
			{
				return;
			}

			StopCoroutine(_scrolling);
			_scrolling = null;
			title.rectTransform.anchoredPosition = _titlePosition;
		}

		//
		// - PRIVATE METHODS -------------------------------------------------------------------------------------------
		//

		/// <summary>
		/// The title runs to its end, waits, goes back to its start and waits, again and again. A
		/// title that fits its frame does not move.
		/// </summary>
		private IEnumerator ScrollTitle()
		{
			RectTransform rect = title.rectTransform;
			_titlePosition = rect.anchoredPosition;
			float overflow = LayoutUtility.GetPreferredSize(rect, 0) - rect.rect.width;

			while (overflow > 0f)
			{
				for (float x = 0f; x < overflow; x += scrollingSpeed * Time.deltaTime)
				{
					rect.anchoredPosition = _titlePosition - new Vector2(x, 0f);
					yield return null;
				}
				yield return new WaitForSeconds(1f);
				rect.anchoredPosition = _titlePosition;
				yield return new WaitForSeconds(1f);
			}
		}
	}
}
