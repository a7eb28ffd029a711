using System;
using System.Collections.Concurrent;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// The adapter factories the filter modules register, by filter key. CreateFilter makes a new adapter per call,
  /// or returns null for a key no module registered.
  /// </summary>
  public class FilterRegistrar : IFilterRegistrar
  {
    private readonly ConcurrentDictionary<string, Func<IFilterAdapter>> _factories = new ConcurrentDictionary<string, Func<IFilterAdapter>>();

    public void RegisterFilter(string key, Func<IFilterAdapter> deleRegFilter)
    {
      _factories[key] = deleRegFilter;
    }

    public IFilterAdapter CreateFilter(string key)
    {
      return _factories.TryGetValue(key, out var factory) ? factory() : null;
    }
  }
}
