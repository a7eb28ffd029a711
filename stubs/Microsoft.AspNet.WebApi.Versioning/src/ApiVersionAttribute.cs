// Stand-in for the Microsoft.AspNet.WebApi.Versioning package: the versions a controller serves.
using System;

namespace Microsoft.Web.Http
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version)
        {
            Version = ApiVersion.Parse(version);
        }

        public ApiVersion Version { get; }
    }
}
