namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// This class represents an Avatar or a Skin and its properties.
	/// </summary>
	public class CustomizableItem
	{
		/// <summary>
		/// Values are cast straight from the "status" number in the database JSON, so the
		/// declaration order must match the numbering the server uses, starting at 0 for None.
		/// </summary>
		public enum CustomizableItemStatus
		{
			None,
			Locked,
			Hidden,
			Unlocked
		}

		/// <summary>
		/// Cast from the "itemType" number of a carousel request, so Avatar must stay 0 and Skin 1.
		/// </summary>
		public enum CustomizableItemType
		{
			Avatar,
			Skin
		}

		/// <summary>
		/// Unique only together with ItemType; an avatar and a skin may share an ID.
		/// </summary>
		public int CustomizableItemID{ get; set;}
		public CustomizableItemType ItemType{ get; set;}
		public CustomizableItemStatus ItemStatus{ get; set;}
		public int JDVersion{ get; set;}
		public int UnlockType {get; set;}
		public string ImageURI {get; set;}
		public int MojoValue {get; set;}

		/// <summary>
		/// Initializes a new instance of the <see cref="LanmeRo.DancerProfile.CustomizableItem"/> class.
		/// </summary>
		public CustomizableItem(){
		}

	}
}
