/*
 * Carousel cell for one action: it shows the action's title on its button and forwards clicks and
 * focus to the enclosing scroller, the carousel and the action's listener.
 */
namespace LanmeRo.Carousel
{
	using UnityEngine;
	using UnityEngine.UI;

	public class ActionItemScript : Misc.AbstractItemScript
	{
		// Needed references
		public Button button;

		// Model
		private ActionModel _action;
		public ActionModel action
		{
			get
			{
				return _action;
			}
			// Setting the model also refreshes the label, and a null or empty title leaves the
			// button non-interactive.
			set
			{
				_action = value;
				button.GetComponentInChildren<Text>().text = _action.Title;
				button.interactable = !string.IsNullOrEmpty(_action.Title);
			}
		}

		private int _actionIndex;

		//
		// - PUBLIC METHODS --------------------------------------------------------------------------------------------
		//

		public override void OnClick()
		{
			base.OnClick();

			CarouselScroller scroller = GetComponentInParent<CarouselScroller>();
			// A click on the item that is already focused validates it through the carousel; any
			// other click only moves focus there and runs its focus activity.
			if (scroller.GetFocusedItem() == _actionIndex)
			{
				// Carousel trigger selected mode
				GetComponentInParent<Carousel>().TriggerSelectedAction();
			}
			else
			{
				// Focus this action
				scroller.FocusItem(_actionIndex);
				scroller.TriggerOnFocusActivity();
			}
		}

		public override void OnFocus()
		{
			// Warn the carousel what action is focused
			GetComponentInParent<Carousel>().ActionFocused(_action);

			// Warn the model
			if (_action.ActionListener != null)
			{
				_action.ActionListener.OnFocus();
			}
		}

		/// <summary>
		/// The stored index is what OnClick compares with the scroller's focused item.
		/// </summary>
		public override void SetModel(object model, int index)
		{
			action = (ActionModel)model;
			_actionIndex = index;
		}

		public override void TriggerOnFocusActivity()
		{
			if (_action.ActionListener != null)
			{
				_action.ActionListener.TriggerOnFocusActivity();
			}
		}
	}
}
