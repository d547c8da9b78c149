namespace LanmeRo.Carousel
{
	/// <summary>
	/// Listener of an action, which can also be validated.
	/// </summary>
	public interface IActionActivityListener : IActivityListener
	{
		void OnValidationTriggered();
	}
}
