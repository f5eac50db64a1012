/*
 * Reports the identity of the assembly containing this code: GetAssembly returns it through
 * reflection, and FullName returns its display name with name, version, culture and public key
 * token.
 */
using System;
using System.Reflection;

namespace nsNorriRix.nsHardware
{
    /// <summary>
    /// Summary description for Version.
    /// </summary>
    public class Version
        {
            public Version()
            {
            }

            public System.Reflection.Assembly GetAssembly()
            {
                return Assembly.GetExecutingAssembly();
            }

            public string FullName()
            {
                Assembly TheAssembly;

                TheAssembly = Assembly.GetExecutingAssembly();
                return TheAssembly.FullName;
            }
        }
}
