namespace Evvovik.Api.AppServices.V6.Types.Order
{
	/// <summary>
	/// Manual is 0 and so the default.
	/// </summary>
	public enum OrderExecutionMode
	{
		Manual = 0,
		AutoAccept = 1
	}
}
