using System.Security.Principal;

namespace LogCollectorTool
{
    class CheckElevation
    {
        /// <summary>
        /// True when the process runs with administrator rights (an elevated token).
        /// </summary>
        public bool checkElevationPrivilege()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
