namespace Evvovik.Api.AppServices.V6.Types.Order
{
    /// <summary>
    /// The current state of an order.
    /// </summary>
    public enum OrderState
    {
        /// <summary>
        /// States are listed in lifecycle order, scheduled before completed.
        /// </summary>
        scheduled,
        accepted,
        inProgress,
        completed
    }
}
