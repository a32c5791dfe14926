/*
 * Formats an assembly's simple name and version, separated by a space, as one string.
 */
using System.Reflection;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseFiles
    {
        // The assembly's name and version
        public static string driverVersion(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            return $"{name.Name} {name.Version}";
        }
    }
}
