using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// Exception Summary for EEPROM_AT25640.
	/// </summary>
	public class exAT25640:System.ApplicationException
	{
		public exAT25640():base("Unknown AD25640 Exception")
		{
		}
		public exAT25640(string s):base(s)
		{
		}
	}

    [Serializable]
	/// <summary>
	/// AT25640 EEPROM Class
	/// </summary>
	public class EEPROM_AT25640
	{
		public const int	EEPROM_SIZE = 8192;
		private byte [] EEPROM;

		private ISIP plx;

		/// <summary>
		/// Allocate buffer and read EEPROM Data
		///<p>This function also checks for the existence of the EEPROM and
		/// throws if it is not found.</p>
		/// </summary>
		public EEPROM_AT25640(ISIP plx)
		{
			EEPROM = new byte[EEPROM_SIZE];
			this.plx = plx;
			byte Status = plx.SIPEepromStatus();
			// Status 0 means the EEPROM is present; any other value throws.
			if(Status == 0)
			{
				plx.SerialSIPEepromRead(EEPROM);
			}
			else
				throw new exAT25640("SIP EEPROM not found!");
		}
		~EEPROM_AT25640()
		{
			plx = null;
		}

		/// <summary>
		/// Read EEPROM data</summary>
		public void Read()
		{
			plx.SerialSIPEepromRead(EEPROM);
		}

		/// <summary>
		/// Length of EEPROM data. 
		/// </summary>
		public int DataLength
		{
			get
			{
				// variable data length
				if(IsValid)
					return 4 + CrCount + 2 + SmCount;
				else
					return 0;
			}
		}

		/// <summary>
		/// Clear EEPROM. Writes a valid header with no config registers and no shared memory.
		/// </summary>
		public void Clear()
		{
			// Both load flags are set, with zero config and zero shared-memory lengths.
			EEPROM[0] = 0x5A;
			EEPROM[1] = 0x03;
			EEPROM[2] = 0x00;
			EEPROM[3] = 0x00;
			//set shared memory length to zero
			EEPROM[4] = 0x00;
			EEPROM[5] = 0x00;
		}

		/// <summary>
		/// Write EEPROM
		/// </summary>
		public void Write()
		{
			plx.SerialSIPEepromWrite(EEPROM);
		}

		/// <summary>
		/// Data from the EEPROM</summary>
		public byte [] Data
		{
			get
			{
				return EEPROM;
			}
		}

		/// <summary>
		///  true if EEPROM is valid. </summary>
		public bool IsValid
		{
			get
			{
				if(EEPROM[0] == 0x5A) // check header
					return true;
				else
					return false;
			}
		}

        /// <summary>
        /// true to load shared memory to Board.
        /// Note that this is ignored if the EEPROM isn't valid.
        /// </summary>
        public bool LoadSharedMemory
        {
            get
            {
                // bit 1
                if (IsValid && (EEPROM[1] & 0x02) != 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value == true)
                    EEPROM[1] = (byte)(EEPROM[1] | 0x02);
                else
                    EEPROM[1] = (byte)(EEPROM[1] & 0xFD);
            }
        }

        /// <summary>
        /// true to load config registers to Board.
        /// Note that this is ignored if the EEPROM isn't valid.
        /// </summary>
        public bool LoadConfigRegs
        {
            get
            {
                // bit 0
                if (IsValid && (EEPROM[1] & 0x01) != 0)
                    return true;
                else
                    return false;
            }
            set
            {
                if (value == true)
                {
                    EEPROM[1] = (byte)(EEPROM[1] | 0x01);
                }
                else
                    EEPROM[1] = (byte)(EEPROM[1] & 0xFE);
            }
        }

		// count of config registers data in bytes
		private short CrCount
		{
			get
			{
				if(IsValid)
				{
					int i = 0x0002;
					return (short)(EEPROM[i] + (EEPROM[i+1]<<8));
				}
				else
					return 0;
			}
			set
			{
				// write length
				int i = 0x0002;
				EEPROM[i] = (byte)(value & 0x00ff);
				EEPROM[i+1] = (byte)((value & 0xff00) >> 8);
			}
		}

		// count of shared mem data in bytes
		private short SmCount
		{
			get
			{
				if(IsValid)
				{
					// get plen address
						int i = 0x0004 + CrCount;
					return (short)(EEPROM[i] + (EEPROM[i+1]<<8));
				}
				else
					return 0;
			}
			set
			{
				// get plen address
					int i = 0x0004 + CrCount;
				EEPROM[i] = (byte)(value & 0x00ff);
				EEPROM[i+1] = (byte)((value & 0xff00) >> 8);
			}
		}

		/// <summary>
		/// Add an address/value pair to EEPROM.
		/// The address is the PCI Bus address of the Register.
		/// Return the count of AddressValue pairs in the EEPROM.
		/// </summary>
		public int AddAddress(short address, int value)
		{
			if(IsValid)
			{
					// Shared memory is saved first because the new entry overwrites its length
					// word and start; it is rewritten after CrCount grows by 6.
					byte [] sharedmem = this.SharedMemory;
					// constuct address for data entry
					int i = 0x0004 + CrCount;
					EEPROM[i] = (byte)(address & 0x00ff);
					EEPROM[i+1] = (byte)((address & 0xff00)>>8);
					EEPROM[i+2] = (byte)(value & 0x000000ff);
					EEPROM[i+3] = (byte)((value & 0x0000ff00) >> 8);
					EEPROM[i+4] = (byte)((value & 0x00ff0000) >> 16);
					EEPROM[i+5] = (byte)((value & 0xff000000) >> 24);
					CrCount += (short)6;
					SmCount = (short)0;
					this.SharedMemory = sharedmem;
					// return count
					return CrCount/6;
			}
			else
				return 0;
		}

		/// <summary>
		/// Updates the AddressValue pair indexed by index, where Index is zero based
		/// with address and value.
		/// The address is the PCI Bus Register address.
		/// </summary>
		public void UpdateAddress(int index, short address, int value)
		{
			if(IsValid)
			{
				//calcuate address pointer
				int x = 4 + (index * 6);
				// The index must address an existing entry; out-of-range indices are ignored
				// silently.
				if((x >= 4) && (x < (4 + CrCount)))
				{
					EEPROM[x] = (byte)(address & 0x00ff);
					EEPROM[x+1] = (byte)((address & 0xff00)>>8);
					EEPROM[x+2] = (byte)(value & 0x000000ff);
					EEPROM[x+3] = (byte)((value & 0x0000ff00) >> 8);
					EEPROM[x+4] = (byte)((value & 0x00ff0000) >> 16);
					EEPROM[x+5] = (byte)((value & 0xff000000) >> 24);
				}
			}
		}

		/// <summary>
		/// Delete the AddressValue pair indexed by Index. Index is zero based
		/// </summary>
		public void DeleteAddress(int index)
		{
			if(IsValid)
			{
				//calcuate starting byte position
				int x = 4 + (index * 6);
				if((x >= 4) && (x < (4 + CrCount)))
				{
					// 0x0004 to start of index
					// x to 0x0004+crcount is data
					// 0x0004+crcount to x-1 is data
					// 0x0004+crcount is mem len word
					// 0x0004+crcount+2 is smem
					// move bytes after x, 6 bytes down
					int end = 4 + CrCount + 2 + SmCount;
					for(int i = x; i < end; i++)
					{
						EEPROM[i] = EEPROM[i+6];
						EEPROM[i+6] = 0; 
					}
					CrCount -= (short)6;
				}
			}
		}
		
		/// <summary>
		/// Clears all address and shared Memory values in the EEPROM instance.
		/// </summary>
		public void ClearAddresses()
		{
			while(CrCount > 0)
				DeleteAddress(0);
		}

		/// <summary>
		/// Shared Memory Data Read/Write property
		/// Set to null deletes shared memory from EEPROM
		/// Shared memory consists of 16 bit words</summary>
		public byte [] SharedMemory
		{
			get
			{
				byte [] sm = null;
				if(SmCount > 0)
				{
					sm = new byte [SmCount];
					for(int i = 0; i < SmCount; i++)
					{
						sm[i] = EEPROM[4 + CrCount + 2 + i];
					}
				}
				return sm;
			}

			set
			{
				int i = 4 + CrCount + 2;
				if(value != null)
				{
					int len = value.Length;
					for(int j = i; j < i + len; j++)
						EEPROM[j] = value[j-i];

					// Odd lengths get a zero pad byte, but the stored count remains value.Length.
					if(len % 2 == 1) // for short data size must be byte align
					{
						EEPROM[i + len] = 0x00; // pad last byte with zero
						len += 1;
					}
					
					// Zeroes leftover bytes when the new block is shorter than the old one.
					for(int j = i + value.Length; j < i + SmCount; j++)
						EEPROM[j] = 0x00;
				
					SmCount = (short)value.Length;
				}
				else
				{
					for(int j = i; j < i + SmCount; j++)
						EEPROM[j] = 0x00;
					SmCount = (short)0;
				}
			}
		}
	}
}
