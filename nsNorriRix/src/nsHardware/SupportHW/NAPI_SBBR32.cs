using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// Base Class for any exception that deals with the PLX Board/Driver.
	/// </summary>
	public class exPLXException : ApplicationException
	{
		/// <summary>
		/// Callers can catch this single type to handle every PLX driver and board failure.
		/// </summary>
		public exPLXException() {}
		public exPLXException(string s) : base(s) { }
	}

	/// <summary>
	/// The PLX Driver could not find the A/D Board or the Driver.
	/// </summary>
	public class exPLXNotFound : exPLXException
	{
		public exPLXNotFound() : base ("PLX Driver or A/D Board Not Found") { }
	}

	/// <summary>
	/// Unable to open PLX Driver.
	/// </summary>
	public class exPLXOpenFailed : exPLXException
	{
		public exPLXOpenFailed() : base("PLX Driver Could not be Opened") { }
	}

	/// <summary>
	/// Unable to Map the A/D Board's Bar Port.
	/// </summary>
	public class exPLXBarMapFailed : exPLXException
	{
		public exPLXBarMapFailed() : base("PLX BAR Port could not be Mapped") {}
	}

	/// <summary>
	/// Unable to Reset the PLX Driver.
	/// </summary>
	public class exPLXResetFailed : exPLXException
	{
		public exPLXResetFailed() : base("PLX driver could not be Reset") {}
	}

	/// <summary>
	/// Thrown if there was an Error in any DLL function that accesses the EEPROM
	/// </summary>
	public class exPLXEEPROM : exPLXException
	{
		/// <summary>
		/// The parameterless form gives a fixed message. Use the string form to name which EEPROM
		/// call failed.
		/// </summary>
		public exPLXEEPROM() : base("PlxSerialEeprom Failed") {}
		public exPLXEEPROM(string s) : base(s) {}
	}

	
	
	
	
	
	/// <summary>
	/// The following exceptions are associated with IDMAs.
	/// </summary>

	public class exIDMA : ApplicationException
	{
		/// <summary>
		/// This is separate from exPLXException, so catching PLX errors does not catch DMA errors.
		/// </summary>
		public exIDMA() : base ("IDMA Exception")			{}
		public exIDMA(string s) : base(s)					{}
	}
}
