using System;

namespace nsNorriRix.nsHardware
{
  /// <summary>
  /// Base of nsHardware's hardware exceptions.
  /// </summary>
  public class exHardware : System.ApplicationException
  {
    public exHardware(string s) : base(s) {}
  }
}
