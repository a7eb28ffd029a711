/*
 * Identifies a user by Guid and name, and lists the user's roles.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.UsersAndRoles
{
    public class UserInfo
    {
        public string FirstName { set; get; }
        public string LastName { set; get; }
        public RoleInfo[] Roles { set; get; }
        public Guid Guid { set; get; }
    }
}
