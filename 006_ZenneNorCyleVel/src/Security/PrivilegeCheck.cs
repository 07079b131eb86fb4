/*
 * Checks whether the Windows identity running this process is in the built-in Administrators role.
 */
using System.Security.Principal;

namespace ZenneNor.CyleVel.Security
{
    public class PrivilegeCheck
    {
        public bool IsInAdminRole()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
