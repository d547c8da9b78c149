using System;
using System.Collections.Generic;
using UnityEngine;
using LightJSON;
using LanmeRo.Carousel;
using LanmeRo.Localization;

namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// This class is responsible for preparing the carousel data needed to display 
	/// the dancer profile edition screens. It receives a Carousel model source with some metadata
	/// then the class will construct the right model and fill it with database and profile information.
	/// </summary>
	public class DancerProfileCarouselModelBuilder
	{
		/// <summary>
		/// Stays at 0,0 unless an item whose ID equals the current ID is built. If several match,
		/// the last one built wins.
		/// </summary>
		public int InitialRowIndex { get; private set; }
		public int InitialItemIndex { get; private set; }

		private HashSet<int> _unlockedItems;
		private int _currentCustomizableItemId;


		/// <summary>
		/// Initializes a new instance of the <see cref="LanmeRo.DancerProfile.DancerProfileCarouselModelBuilder"/> class.
		/// </summary>
		public DancerProfileCarouselModelBuilder()
		{
			InitialRowIndex = 0;
			InitialItemIndex = 0;
		}
		/// <summary>
		/// Build the CarouselModel that can be used for a Dancer Profile Edition.
		/// </summary>
		/// <returns>The model.</returns>
		/// <param name="source">Source.</param>
		public CarouselModel BuildModel(JSON source, HashSet<int> unlockedItems, int currentCustomizableItemId)
		{
			CarouselModel model = new CarouselModel();
			// Stored in fields because BuildRowModel and BuildItemModel read these values while a
			// model is being built.
			_unlockedItems = unlockedItems;
			_currentCustomizableItemId = currentCustomizableItemId;

			//Global carousel metadata
			model.HasVisibleActions = false;
			model.IsEnabled = true;

			//Fill the carousel with his row datas
			List<JSON> categories = source.GetFieldAsArray("categories");
			for (int i = 0; i < categories.Count; i++)
			{
				// The next row's index is taken as model.Rows.Count, so skipped empty rows leave
				// no gaps. For example, if category 1 is empty, category 2 gets row index 1.
				RowModel rowModel = BuildRowModel(categories[i], model.Rows.Count);
				if (rowModel != null)
				{
					model.Rows.Add(rowModel);
				}
			}
			return model;
		}

		//build a RowModel section inside the CarouselModel from a CarouselSource section
		private RowModel BuildRowModel(JSON rowSource, int currentRowIndex)
		{
			RowModel model = new RowModel();
			model.Title = rowSource.GetFieldAsString("title");

			List<JSON> itemsSource = rowSource.GetFieldAsArray("items");

			for(int i = 0; i < itemsSource.Count; i++)
			{
				JSON offlineRequest = itemsSource [i].GetFieldAsObject("offlineRequest");

				// itemType and sortBy default to 0 (Avatar, Id). jdVersion and lockType have no
				// default here.
				CustomizableItem.CustomizableItemType itemType = (CustomizableItem.CustomizableItemType)(int)offlineRequest.GetFieldAsNumber("itemType", 0);
				CustomizableItemDatabase.CustomizableItemSortBy sortBy = (CustomizableItemDatabase.CustomizableItemSortBy)(int)offlineRequest.GetFieldAsNumber ("sortBy", 0);
				int jdVersion = (int)offlineRequest.GetFieldAsNumber("jdVersion");
				int lockType = (int)offlineRequest.GetFieldAsNumber("lockType");

				List<CustomizableItem> items = CustomizableItemDatabase.Instance.queryDatabase(itemType, lockType, jdVersion);
				// An item stays visible if it is in the unlocked set, if its status is Unlocked,
				// or if it is the profile's current avatar or skin. The current one stays so that
				// it can still be shown and focused.
				items.RemoveAll(delegate(CustomizableItem x)
				{
					return !_unlockedItems.Contains(x.CustomizableItemID) && x.ItemStatus != CustomizableItem.CustomizableItemStatus.Unlocked &&
						!IsCurrentItem(itemType, x.CustomizableItemID);
				});

				if (sortBy != CustomizableItemDatabase.CustomizableItemSortBy.None) 
				{
					if(sortBy == CustomizableItemDatabase.CustomizableItemSortBy.Id)
					{
						items.Sort(delegate(CustomizableItem item1, CustomizableItem item2) 
						{ 
							// Subtracting works as a comparer only while the difference fits in an
							// int. IDs such as 507 and 54 give 453, a positive result.
							return item1.CustomizableItemID - item2.CustomizableItemID; 
						});
					}
					else if(sortBy == CustomizableItemDatabase.CustomizableItemSortBy.Mojo)
					{
						items.Sort(delegate(CustomizableItem item1, CustomizableItem item2) 
						{ 
							return item1.MojoValue - item2.MojoValue; 
						});
					}
				}


				// The item index counts within the row, across its requests.
				for(int j = 0; j < items.Count; j++)
				{
					ItemModel newModel = BuildItemModel(items[j], currentRowIndex, model.Items.Count);
					model.Items.Add(newModel);
				}
			}
			// Returning null for a row with no items tells BuildModel to leave that category out.
			if (model.Items.Count == 0)
			{
				model = null;
			}
			return model;
		}

		private bool IsCurrentItem(CustomizableItem.CustomizableItemType type, int id)
		{
			if (type == CustomizableItem.CustomizableItemType.Avatar)
			{
				// Compares with the saved DancerInfo, not EditionInfo, so this is the server-side
				// selection.
				return id == DancerProfileManager.Instance.DancerInfo.AvatarId;
			}
			else
			if (type == CustomizableItem.CustomizableItemType.Skin)
			{
				return id == DancerProfileManager.Instance.DancerInfo.SkinId;
			}
			return false;
		}
			

		//build an ItemModel inside a RowModel from a source Item model
		private ItemModel BuildItemModel(CustomizableItem itemSource, int rowIndex, int itemIndex)
		{
			ItemModel model = new ItemModel();
			// Every item gets the same localized title; only the image and listener tell items
			// apart.
			model.Title = LocalizationManager.Instance.GetLocalizedString(13616);
			model.ImageURI = itemSource.ImageURI;
			model.IsEnabled = true;
			model.IsLocked = false;
			model.ItemListener = new DancerProfileItemActivityListener(itemSource.CustomizableItemID);
			ActionModel action = BuildActionModel();
			model.Actions.Add(action);
			// Matched by ID alone, so an avatar and a skin sharing the current ID would both move
			// the initial focus.
			if (itemSource.CustomizableItemID == _currentCustomizableItemId)
			{
				InitialRowIndex = rowIndex;
				InitialItemIndex = itemIndex;
			}
			return model;
		}

		//build an ActionModel inside an ItemModel
		private ActionModel BuildActionModel()
		{
			ActionModel action = new ActionModel();
			action.ActionListener = new DancerProfileActionActivityListener();
			return action;
		}
	}	
}
