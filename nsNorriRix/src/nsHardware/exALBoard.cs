/*
 * Exception for board-level errors, with a generic default message.
 */
using System;

namespace nsNorriRix.nsHardware
{
  public class  exALBoard : System.ApplicationException 
  {
    public exALBoard() : base("Unknown ALBoard Exception.") {}
    public exALBoard(string s) : base(s) {}
  }
}
