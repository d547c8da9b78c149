namespace LanmeRo.Resources
{
	/// <summary>
	/// Called by Manager when a requested load of the resource has ended.
	/// </summary>
	public delegate void OnResourceLoaded(Resource resource);
}
