/*
 * Maps filter keys to factory functions, so adapters are built on request.
 */
using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Filter
{
    public interface IFilterRegistrar
    {
        void RegisterFilter(string key, Func<IFilterAdapter> deleRegFilter);
        IFilterAdapter CreateFilter(string key);
    }
}
