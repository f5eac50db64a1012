using System;
using System.Reflection;



namespace nsNorriRix.nsAPI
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

        /// <summary>
        /// GetEntryAssembly returns null when there is no managed entry point, and then this library's
        /// own assembly is named. CodeBase gives a URI-form path rather than a plain file path.
        /// </summary>
        public string AppName()
        {
            Assembly TheAssembly;

            TheAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return TheAssembly.CodeBase;
        }

    }


}
