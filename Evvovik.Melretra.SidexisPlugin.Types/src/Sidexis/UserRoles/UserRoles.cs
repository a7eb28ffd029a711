using System;
using System.Collections.Generic;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.UserRoles
{
    /// <summary>
    /// A Sidexis user with its roles.
    /// </summary>
    public class UserRoles
    {
        public Guid Guid { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public IEnumerable<Roles> Roles { get; set; }
    }
}
