namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    ///     A base class for all DTO classes that mirror unmanaged structs
    /// </summary>
    /// <typeparam name="T">type of the class to mirror</typeparam>
    public class DtoBase<T>
    {
        /// <summary>
        ///     Instance of mirrored in type.
        /// </summary>
        public T Base;
    }
}
