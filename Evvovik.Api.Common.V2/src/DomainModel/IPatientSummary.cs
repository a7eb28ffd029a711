namespace Evvovik.Api.Common.V2.DomainModel
{
    /// <summary>
    /// A patient's summary.
    /// </summary>
    public interface IPatientSummary
    {
    }
}
