/*
 * Exception for a rejected PCI bus register address; the int constructor prints the address in
 * hex, so 4096 appears as 0x1000.
 */
using System;

namespace nsNorriRix.nsHardware
{
	public class exBadAddress : System.ApplicationException
	{
		public exBadAddress() : base("Bad PCIBus Register Address.")
		{}
		public exBadAddress(int a) : base("Bad PCIBus Register Address 0x" + a.ToString("X"))
		{}
	}
}
