/*
 * Builds a list of the installed boards by asking each PLX helper in turn for a board count until
 * one reports a non-zero count. It then opens each board index as a PCIBus, works out the board
 * type from the PCI device ID, and uses the subsystem ID as well for two of the IDs. It records
 * the board's serial number and disposes the bus object before moving to the next index.
 */
using System;

namespace nsNorriRix.nsAPI
{

	/// <summary>
	/// ALDriver.cs provides access to the device driver capabilities of Quanovan hardware.
	/// Currently this role is utilized primarily for management of the Serial EEPROM on ATS-2xx, ATS-4xx, and
	/// ATS-5xx which is based on PLX technology 9054.  
	/// </summary>
	public class ALBoardDesc
	{
	
		/// <summary>
		/// Taken from the PCI device ID, or from device plus subsystem ID. It is Unknown when no
		/// case matches.
		/// </summary>
		public eBoardType BoardType;
		/// <summary>
		/// Copied from the PCIBus object opened for the same index.
		/// </summary>
		public Int32 SerialNumber;

	}
	public class ALDriver
	{
		/// <summary>
		/// Holds one entry per counted board, at the same index passed to PCIBus. It is an empty
		/// array when every helper counts zero.
		/// </summary>
		public ALBoardDesc[] boards;

		public ALDriver()
		{
			// Only the first non-zero count is used. For example, if ALPLX_71 returns 0 and
			// ALPLX_63 returns 2, the array gets length 2 and the remaining helpers are never
			// queried.
			Int64 numPLX = nsNorriRix.nsHardware.SupportHW.ALPLX_71.GetNumberofBoards();
			if(numPLX == 0)
				numPLX = nsNorriRix.nsHardware.SupportHW.ALPLX_63.GetNumberofBoards();
			if(numPLX == 0)
			{
                numPLX = nsNorriRix.nsHardware.SupportHW.ALPLX_52.GetNumberofBoards();
			}
			if(numPLX == 0)
			{
				numPLX = nsNorriRix.nsHardware.SupportHW.ALPLX_44.GetNumberofBoards();
			}
			if(numPLX == 0)
			{
				numPLX = nsNorriRix.nsHardware.SupportHW.ALPLX_35.GetNumberofBoards();
			}
			boards = new ALBoardDesc[numPLX];
			for(int i=0;i<numPLX;i++)
			{
				boards[i] = new ALBoardDesc();
				nsNorriRix.nsHardware.SupportHW.PCIBus pci = new nsNorriRix.nsHardware.SupportHW.PCIBus(i,false);
				// Several device IDs share a type in pairs; for example, 0x102C and 0x902C both
				// give AL212.
				switch(pci.DeviceID)
				{
					case 0x4018: boards[i].BoardType = eBoardType.AL4108; break;
					case 0x102C: boards[i].BoardType = eBoardType.AL212; break;
					case 0x1028: boards[i].BoardType = eBoardType.AL8200; break;
					case 0x1058: boards[i].BoardType = eBoardType.AL500; break;
					case 0x10A8: boards[i].BoardType = eBoardType.AL1G; break;
					case 0x902C: boards[i].BoardType = eBoardType.AL212; break;
					case 0x9028: boards[i].BoardType = eBoardType.AL8200; break;
					case 0x9058: boards[i].BoardType = eBoardType.AL500; break;
					case 0x90A8: boards[i].BoardType = eBoardType.AL1G; break;
					case 0x20A7: boards[i].BoardType = eBoardType.AL82G; break;
					// For this device ID, the subsystem ID picks the variant. For example, 0x1010
					// gives AL8xGT1, and an unlisted value gives Unknown.
					case 0x8311:
						switch(pci.subSystemID)
						{
							case 0x30: boards[i].BoardType = eBoardType.AL8xGT3; break;
							case 0x15: boards[i].BoardType = eBoardType.AL8xGT15; break;
							case 0x1010: boards[i].BoardType = eBoardType.AL8xGT1; break;
							case 0x1005: boards[i].BoardType = eBoardType.AL8xGT05; break;
							case 0x130: boards[i].BoardType = eBoardType.AL8xGTS3; break;
							case 0x115:	boards[i].BoardType = eBoardType.AL8xGTS15; break;
							case 0x1110: boards[i].BoardType = eBoardType.AL8xGTS1; break;
							case 0x1105: boards[i].BoardType = eBoardType.AL8xGTS05; break;
							default: boards[i].BoardType = eBoardType.Unknown; break;
						}; 
						break;
					// This ID has its own subsystem table. Both 0x1001 and 0x1101 give AL8xGT10A.
					case 0x20F7:
						switch(pci.subSystemID)
						{
							case 0x00:	boards[i].BoardType = eBoardType.AL83G; break;
							case 0x01:  boards[i].BoardType = eBoardType.AL8xGT1; break;
							case 0x02:	boards[i].BoardType = eBoardType.AL8xGT2; break;
							case 0x03:  boards[i].BoardType = eBoardType.AL8xGT3; break;
							case 0x04:	boards[i].BoardType = eBoardType.AL8xGT15; break;
							case 0x05:  boards[i].BoardType = eBoardType.AL8xGT05; break;
							case 0x101: boards[i].BoardType = eBoardType.AL8xGTS1; break;
							case 0x102: boards[i].BoardType = eBoardType.AL8xGTS2; break;
							case 0x103: boards[i].BoardType = eBoardType.AL8xGTS3; break;
							case 0x104: boards[i].BoardType = eBoardType.AL8xGTS15; break;
							case 0x105: boards[i].BoardType = eBoardType.AL8xGTS05; break;
                            case 0x1001: boards[i].BoardType = eBoardType.AL8xGT10A; break;
                            case 0x1002: boards[i].BoardType = eBoardType.AL8xGT05A; break;
                            case 0x1003: boards[i].BoardType = eBoardType.AL8xGT052A; break;
                            case 0x1101: boards[i].BoardType = eBoardType.AL8xGT10A; break;
                            case 0x1102: boards[i].BoardType = eBoardType.AL8xGTS05A; break;
                            case 0x1103: boards[i].BoardType = eBoardType.AL8xGTS052A; break;
							default: boards[i].BoardType = eBoardType.Unknown; break;
						}; 
						break;
					default: boards[i].BoardType = eBoardType.Unknown; break;
				}
				boards[i].SerialNumber = pci.SerialNumber;
				// Each PCIBus is released once its ID and serial number have been read, before the
				// next index is opened.
				pci.Dispose();
			}
		}

	}

}
