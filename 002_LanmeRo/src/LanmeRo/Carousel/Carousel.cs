/*
 * Coordinates a two-level carousel: a root scroller that shows rows of items, and an optional
 * scroller that lists the actions of the focused item. Link must be called first to store the
 * model and the scrollers. After that, focus changes rebuild the action list and record which
 * action a later TriggerSelectedAction will validate. The class also tracks one selected button by
 * reference and updates the focused category label.
 */
namespace LanmeRo.Carousel
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	// Script attached to a Carousel prefab instance
	public class Carousel : MonoBehaviour {

		// Needed references
		public GameObject focusedCategoryNameLabel;

		// MODEL
		private CarouselModel _model;
		public int focusedRow { get; private set; }
		public int focusedItem { get; private set; }
		
		private CarouselScroller _rootScroller;
		private CarouselScroller _actionScroller;
		
		private ActionModel _selectedAction;

		private CarouselButton _selectedButton;

		public Carousel()
		{
			// -1 marks that no row or item has been focused yet.
			focusedRow = -1;
			focusedItem = -1;
		}

		//
		// - PUBLIC METHODS --------------------------------------------------------------------------------------------
		//

		public void Link(CarouselModel model, CarouselScroller rootScroller, CarouselScroller actionScroller)
		{
			this._model = model;
			this._rootScroller = rootScroller;
			this._actionScroller = actionScroller;

			// Feed the scroller the carousel model (to display what it has to display)
			model.Rows.ForEach(rootScroller.AddItem);
		}

		public void SetEnabled(bool enabled)
		{
			_rootScroller.gameObject.SetActive(enabled);
			if (_actionScroller != null)
			{
				_actionScroller.gameObject.SetActive(enabled);
			}
		}

		public void SetupFocus(int row, int item, int action)
		{
			UnityEngine.Debug.Log("[SetupFocus]");

			focusedRow = row;
			focusedItem = item;

			_rootScroller.FocusItem(focusedRow, focusedItem);

			// The root scroller receives the indices as given, but the action list is rebuilt only
			// when both indices fall inside the model.
			if (row >= 0 && row < _model.Rows.Count)
			{
				List<ItemModel> items = _model.Rows[row].Items;

				if (item >= 0 && item < items.Count)
				{
					List<ActionModel> actions = items[item].Actions;

					UpdateActions(actions, action);
				}
			}
		}

		public void onFocusActivityTriggered(int row, int item, List<ActionModel> actions)
		{
			// Repeated activity on the same cell keeps the current action focus; a new cell
			// rebuilds the list with its first action focused.
			if (row != focusedRow || item != focusedItem)
			{
			  	UpdateActions(actions, 0);

				focusedRow = row;
				focusedItem = item;
			}
		}

		public void UpdateFocusedCategoryName(string name)
		{
			focusedCategoryNameLabel.GetComponent<Text>().text = name;
			// Restarts the label animation from its beginning on whichever layer holds that state.
			focusedCategoryNameLabel.GetComponent<Animator>().Play("TxtCurrentFilter", -1, 0f);
		}

		public void ActionFocused(ActionModel action)
		{
			_selectedAction = action;	

		}

		private void UpdateActions(List<ActionModel> actionsList, int focusedActionIndex) 
		{
			// The selected action is stored before the null check, so validation still works
			// without an action scroller; an empty list makes this indexing throw.
			_selectedAction = actionsList[focusedActionIndex];

			// No action carousel in this configuration
			if (_actionScroller == null)
			{
				return;
			}

			_actionScroller.ResetItemsModel();

			actionsList.ForEach((ActionModel action) => {
				_actionScroller.AddItem(action);
			});

			_actionScroller.FocusItem(focusedActionIndex);
		}

		public void TriggerSelectedAction()
		{
			if (_selectedAction.ActionListener != null)
			{
				// Trigger validation in the associated model
				_selectedAction.ActionListener.OnValidationTriggered();
			}
		}

		public void SelectButton (CarouselButton button)
		{
			_selectedButton = button;
		}

		public bool IsButtonSelected(CarouselButton button)
		{
			return _selectedButton == button;
		}
	}
}
