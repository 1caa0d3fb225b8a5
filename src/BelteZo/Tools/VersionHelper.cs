/*
 * Gets the executing assembly's version by cutting it out of the assembly's full display name.
 */
using System;
using System.Reflection;

namespace BelteZo.Tools
{
    public class VersionHelper
    {

        public static Version GetVersion()
        {
            Version ver;

            string name = Assembly.GetExecutingAssembly().FullName;

            string partVersion = name.Split(new[] {'='})[1];

            string versionString = partVersion.Split(new[] {','})[0];

            ver = new Version(versionString);


            return ver;
        }
    }
}
