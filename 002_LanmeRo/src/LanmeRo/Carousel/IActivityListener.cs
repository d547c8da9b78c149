namespace LanmeRo.Carousel
{
	/// <summary>
	/// Told when its carousel entry gets the focus (OnFocus), and when that focus is to be acted
	/// upon, which the scroller asks for only when the user moved it (TriggerOnFocusActivity).
	/// </summary>
	public interface IActivityListener
	{
		void OnFocus();

		void TriggerOnFocusActivity();
	}
}
