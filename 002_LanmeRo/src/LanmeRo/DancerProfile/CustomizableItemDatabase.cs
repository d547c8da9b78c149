using System;
using System.Collections.Generic;
using LightJSON;
using UnityEngine;

namespace LanmeRo.DancerProfile
{
	public sealed class CustomizableItemDatabase
	{
		/// <summary>
		/// Cast from the "sortBy" number of a carousel request. A missing field reads as 0, which
		/// sorts by Id.
		/// </summary>
		public enum CustomizableItemSortBy : int
		{
			Id = 0,
			Mojo = 1,
			None = 2
		};
			
		//Singleton initialization
		static readonly CustomizableItemDatabase _instance = new CustomizableItemDatabase();
		/// <summary>
		/// Filled only through Setup and never cleared, so repeated setups add new entries and keep
		/// earlier ones.
		/// </summary>
		public List<CustomizableItem> Database { get; private set; }

		public static CustomizableItemDatabase Instance
		{
			get { return _instance; }
		}

		CustomizableItemDatabase () 
		{
			Database = new List<CustomizableItem>();
		}

		/// <summary>
		/// Setup the specified database JSON.
		/// </summary>
		/// <param name="database">Database.</param>
		public void Setup(JSON database)
		{
			// A null database leaves the current contents untouched and raises no error.
			if (database != null)
			{
				//Avatar customizable items
				JSON avatarsJSON = database.GetFieldAsObject("avatars");
				// Throws if the "avatars" or "skins" object is absent, because Children is read
				// without a null check.
				LoadCustomizableItems(avatarsJSON.Children, CustomizableItem.CustomizableItemType.Avatar);

				//Skin customizable items
				JSON skinsJSON = database.GetFieldAsObject("skins");
				LoadCustomizableItems(skinsJSON.Children, CustomizableItem.CustomizableItemType.Skin);
			}
		}

		/// <summary>
		/// Query the datbase.
		/// </summary>
		/// <returns>The filtered list.</returns>
		/// <param name="type">Type: Avatar,Skin.</param>
		/// <param name="unlockType">Unlock type.</param>
		/// <param name="jDVersion">Jd version, -1 for any version.</param>
		public List<CustomizableItem> queryDatabase(CustomizableItem.CustomizableItemType type, int unlockType, int jDVersion)
		{
			// FindAll returns a new list, so callers may remove or sort entries without changing
			// Database.
			List<CustomizableItem> filteredCustomizableItems = Database.FindAll(delegate(CustomizableItem x)
			{
				return x.ItemType == type && 
					(x.JDVersion == jDVersion || jDVersion == -1)
					&& x.UnlockType == unlockType;
			});
			return filteredCustomizableItems;
		}

		//returns the image uri of the item designated by its id, or of the default item if not found
		public string getImageURI(CustomizableItem.CustomizableItemType type, int itemId)
		{
			// An unknown ID falls back to the type default, and for skins that default is an empty
			// string.
			string imageURI = getDefaultImageURI(type);

			CustomizableItem item = Database.Find(delegate(CustomizableItem x)
			{
				return x.ItemType == type && x.CustomizableItemID == itemId;
			});

			if (item != null)
			{
				imageURI = item.ImageURI;
			}

			return imageURI;
		}

		//load CustomizableItem from a JSON object
		private void LoadCustomizableItems(Dictionary<string, JSON> customizableItemMap, CustomizableItem.CustomizableItemType type)
		{
			foreach (var kv in customizableItemMap)
			{
				// Keys must be decimal integers; a non-numeric key throws FormatException and
				// stops loading the remaining entries.
				int customizableId = int.Parse(kv.Key);

				//Ignore already loaded customizable items
				if (Database.Exists(delegate(CustomizableItem x)
				{
					return x.ItemType == type && x.CustomizableItemID == customizableId;
				})){
					Debug.LogErrorFormat("The item of type {0} and id {1} already exists in the Database ", type, customizableId);
				}else{
					CustomizableItem customizableItem = new CustomizableItem ();

					customizableItem.ItemType = type;
					customizableItem.CustomizableItemID = customizableId;
					// No range check is made, so a status number outside the enum yields an
					// undefined enum value.
					customizableItem.ItemStatus = (CustomizableItem.CustomizableItemStatus)kv.Value.GetFieldAsNumber ("status");
					customizableItem.UnlockType = (int)kv.Value.GetFieldAsNumber ("unlockType");
					customizableItem.JDVersion = (int)kv.Value.GetFieldAsNumber ("jdVersion");
					customizableItem.MojoValue = (int)kv.Value.GetFieldAsNumber ("mojoPrice");
					customizableItem.ImageURI = kv.Value.GetFieldAsString ("url");

					Database.Add(customizableItem);
				}
			}
		}

		//returns the URI of the default image for an item type
		public string getDefaultImageURI(CustomizableItem.CustomizableItemType itemType)
		{
			string imageURI = string.Empty;
			switch (itemType)
			{
				case CustomizableItem.CustomizableItemType.Avatar:
					imageURI = "local://DancerProfile/avatar_loading";
					break;

				case CustomizableItem.CustomizableItemType.Skin:
					imageURI = string.Empty;
					break;

				default:
					break;

			}
			return imageURI;
		}
	}
}
