namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// Narrows a certificate look-up; no kind is named by the callers yet, so only null is passed.
    /// </summary>
    public enum CertificateType
    {
    }
}
