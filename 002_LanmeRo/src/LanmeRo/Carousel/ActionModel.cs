namespace LanmeRo.Carousel
{
	/// <summary>
	/// Entry shown in the action carousel; the listener is optional.
	/// </summary>
	public class ActionModel
	{
		// Label
		public string Title { get; set; }

		// Needed for the VideoCarousel to manage its video preview
		public IActionActivityListener ActionListener { get; set; }
	}
}
