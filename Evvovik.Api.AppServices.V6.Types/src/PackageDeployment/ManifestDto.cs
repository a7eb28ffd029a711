/*
 * Carries only a package manifest's integer Version number.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Api.AppServices.V6.Types.PackageDeployment
{
    public class ManifestDto
    {
        public int Version { get; set; }
    }
}
