using System;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.SupportHW
{
	/// <summary>
	/// Summary description for AbstractLayerClass for PLX Device Driver.
	/// Note that the "Get" Properties are defined in the Base Class.
	/// For more information on the API for the PLX Device drivers check
	/// out PLX_SDK_Doc.chm
	/// </summary>
	[Serializable()]
	public class ALPLX_35 : ALPLX_Base, IPlx, ISizedRegister, IDisposable
	{
		/// <summary>
		/// Set by Open in the constructor and passed to every native call. Dispose closes it.
		/// </summary>
		protected int Handle;

		#region Imported NT Dlls
		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern unsafe int PlxSdkVersion(char* Major, char* Minor, char* Rev);  // note pointers
		
		// Device Structure
		private struct DEVICE_LOCATION
		{
			/// <summary>
			/// Field order and sizes must match the native device location layout, because the
			/// struct goes to the driver by reference.
			/// </summary>
			public byte BusNumber;
			public byte SlotNumber;
			public short DeviceId;
			public short VendorId;
			/// <summary>
			/// SerialNumber must be allocated with 12 bytes to match the fixed-size array the
			/// marshaller sends.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=12)]
			public byte[] SerialNumber;//[12];
		} 

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxPciDeviceFind(ref DEVICE_LOCATION pDevice, ref long pRequestLimit);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxPciDeviceOpen(ref DEVICE_LOCATION pDevice, out int pHandle);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxPciDeviceClose(int Handle);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern void PlxPciBoardReset(int Handle);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxPciBarMap(int Handle, byte BarIndex, out int pVa);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxPciBarUnmap(int Handle, ref int pVa);		// note reference

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxDmaStatus(int Handle, eDMA_CHANNEL Channel);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxDmaSglChannelClose(int Handle, eDMA_CHANNEL Channel);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static unsafe extern RETURN_CODE PlxDmaSglChannelOpen(int Handle, eDMA_CHANNEL Channel, DMA_CHANNEL_DESC* pDesc);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern RETURN_CODE PlxDmaControl(int Handle, eDMA_CHANNEL Channel, eDMA_COMMAND cmd);	

		/// <summary>
		/// Passed by pointer to PlxDmaSglChannelOpen, with Value1 carrying DMADesc, so the field
		/// order must stay as it is.
		/// </summary>
		private struct DMA_CHANNEL_DESC
		{
			public int Value1;
			public int Value2;
			public eDMA_CHANNEL_PRIORITY DmaChannelPriority;
		}

		/// <summary>
		/// DoDMATransferWithSize sets only the count, local address, low PCI address and flags. The
		/// other fields stay 0.
		/// </summary>
		private struct DMA_TRANSFER_ELEMENT
		{
			public uint PciAddrLow;
			public uint PciAddrHigh;
			public uint LocalAddr;
			public uint DestAddr;
			public uint TransferCount;
			public uint NextSglPtr;
			public int Flags;
		}

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static unsafe extern RETURN_CODE PlxDmaSglTransfer(int Handle, eDMA_CHANNEL Channel, 
			DMA_TRANSFER_ELEMENT* pTrans, bool ret);
		// note extra level of indirection

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static unsafe extern int PlxSerialEepromPresent(int Handle, RETURN_CODE* ret);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static unsafe extern RETURN_CODE PlxSerialEepromRead(int Handle, 
			eEEPROM_TYPE type, byte* pBuff, int size);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static unsafe extern int PlxPciConfigRegisterRead(byte bus, byte slot, short offset, 
			RETURN_CODE* pRet);

		[System.Runtime.InteropServices.DllImport("PlxAPI35.Dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static unsafe extern RETURN_CODE PlxSerialEepromWrite(int Handle, 
			eEEPROM_TYPE type, byte* pBuff, int size);
		#endregion Imported NT Dlls
		#region Function Definitions

		/// <summary>
		/// Converts an int Channel identifier to a PLX Channel identifier
		/// </summary>
		/// <param name="Channel"></param>
		/// <returns></returns>
		private eDMA_CHANNEL ConvertChan(int Channel)
		{
			// Values outside 0 to 3 fall back to channel 0.
			eDMA_CHANNEL Channel1;
			switch(Channel)
			{
				case 0:
					Channel1 = eDMA_CHANNEL.PrimaryPciChannel0;
					break;
				case 1:
					Channel1 = eDMA_CHANNEL.PrimaryPciChannel1;
					break;
				case 2:
					Channel1 = eDMA_CHANNEL.PrimaryPciChannel2;
					break;
				case 3:
					Channel1 = eDMA_CHANNEL.PrimaryPciChannel3;
					break;
				default:
					Channel1 = eDMA_CHANNEL.PrimaryPciChannel0;
					break;
			}
			return Channel1;
		}


		/// <summary>
		/// Detect the number of boards that are present, or locate the board with the given number.
		/// </summary>
		/// <param name="pDevice"></param>
		/// <param name="pRequestLimit"></param>
		/// <returns></returns>
		private static RETURN_CODE Find(ref DEVICE_LOCATION pDevice, ref long pRequestLimit)
		{
			return PlxPciDeviceFind(ref pDevice, ref pRequestLimit);
		}

		/// <summary>
		/// Open a PLX device with the specified DEVICE_LOCATION structure and return a handle
		/// </summary>
		/// <param name="pDevice"></param>
		/// <param name="pHandle"></param>
		/// <returns></returns>
		private RETURN_CODE Open(ref DEVICE_LOCATION pDevice, out int pHandle)
		{
			return PlxPciDeviceOpen(ref pDevice, out pHandle);
		}

		/// <summary>
		/// Close a PLX device
		/// </summary>
		/// <param name="Handle"></param>
		/// <returns></returns>
		private RETURN_CODE Close(int Handle)
		{
			return PlxPciDeviceClose(Handle);
		}

		/// <summary>
		/// Maps physical memory space associated with a BAR to be accessible by a user mode process
		/// </summary>
		/// <param name="Handle"></param>
		/// <param name="BarIndex"></param>
		/// <param name="pVa"></param>
		/// <returns></returns>
		private RETURN_CODE BarMap(int Handle, byte BarIndex, out int pVa)
		{
			return PlxPciBarMap(Handle, BarIndex, out pVa);
		}

		/// <summary>
		/// UnMaps physical memory space associated with a BAR. 
		/// </summary>
		/// <param name="Handle"></param>
		/// <param name="pVa"></param>
		/// <returns></returns>
		private RETURN_CODE BarUnmap(int Handle, ref int pVa)
		{
			return PlxPciBarUnmap(Handle, ref pVa);
		}
		#endregion Function Definitions

		#region Class Constructors/Destructors

		/// <summary>
		/// Instantiate the first of mulitple HW boards
		/// </summary>
		public ALPLX_35() : this(0)
		{}

		/// <summary>
		/// Constructor for the abstraction layer class.
		/// </summary>
		/// <param name="BoardNumber"></param>
		public unsafe ALPLX_35(long BoardNumber)
		{
			// Check the Device count
			DEVICE_LOCATION DevLoc;
			// Bus and slot 0xff and device id -1 leave those fields open, so the search matches on
			// the vendor id.
			DevLoc.BusNumber = 0xff;
			DevLoc.SlotNumber = 0xff;
			DevLoc.VendorId = 6194;		//0x1832 
			DevLoc.DeviceId = -1;		/* search for all device ids */
			DevLoc.SerialNumber = new byte[12];
			DevLoc.SerialNumber[0] = 0;

			// With this request limit, Find puts the number of matching boards in RequestLimit
			// instead of locating one.
			long RequestLimit = 80001; // Magic Value

			RETURN_CODE  rc;

			rc = Find( ref DevLoc, ref RequestLimit );
			// Only a board number above the count is rejected here. Other misses come from the
			// second Find as exPLXNotFound.
			if (RequestLimit < BoardNumber)
			{
				throw new exALBoard("Board Number "+ BoardNumber.ToString() + " Not Found.");
			}	

			// This Find fills DevLoc with the chosen board's location, which Open and the config
			// register reads below depend on.
			rc = Find(ref DevLoc, ref BoardNumber);
			if (rc != RETURN_CODE.ApiSuccess)
			{
				throw new exPLXNotFound();
			}

			rc = Open(ref DevLoc, out Handle);
			if (rc != RETURN_CODE.ApiSuccess)
			{
				throw new exPLXOpenFailed();
			}

			int PlxTemp;
			// BAR 3 becomes the FPGA mapping that BurstOn and BurstOff write, and BAR 0 the PLX
			// register mapping. Both must succeed before the constructor returns.
			rc = BarMap(Handle, 0x3, out PlxTemp);
			System.Diagnostics.Debug.WriteLine("PlxOpen 0x3 :" + rc.ToString());

			if(rc != RETURN_CODE.ApiSuccess)
			{
				throw new exPLXBarMapFailed();
			}		
				
			this._FPGAMMaddr =  (byte *)(int)PlxTemp;

			rc = BarMap( Handle, 0x0, out PlxTemp );
			System.Diagnostics.Debug.WriteLine("PlxOpen 0x0 :" + rc.ToString());

			if (rc != RETURN_CODE.ApiSuccess)
			{
				throw new exPLXBarMapFailed();
			}
			this._PLXMMaddr = (byte *)(int)PlxTemp;

			this._MemoryMapAddress = _FPGAMMaddr;
			this._PLXMemoryMapAddress = _PLXMMaddr;

			RETURN_CODE pRet;
			// Copies 21 32-bit config registers at byte offsets 0 through 80, in steps of 4.
			for( int i = 0; i < 21; i++ ) {
				_PciConfigRegs[i] = PlxPciConfigRegisterRead( DevLoc.BusNumber,
					DevLoc.SlotNumber, (short)(i*4), &pRet );
			}

			// DmaOpen hands this to the driver as the descriptor's first word on every open.
			// SetDMADesc replaces it.
			base.DMADesc = 0x00060253;
		}


		/// <summary>
		/// Unmaps BAR 3, then BAR 0, then closes the handle. Any exception is swallowed, so the
		/// finalizer path never throws.
		/// </summary>
		public unsafe void Dispose()
		{
			try
			{
				int PlxTemp;
				// A map that the constructor never made, or that is already unmapped, is null and
				// left alone.
				if (this._FPGAMMaddr != null)
				{
					PlxTemp = (int)this._FPGAMMaddr;
					BarUnmap(Handle, ref PlxTemp);
					this._FPGAMMaddr = null;
				}
				if (this._PLXMMaddr != null)
				{
					PlxTemp = (int)this._PLXMMaddr;
					BarUnmap(Handle, ref PlxTemp);
					this._PLXMMaddr = null;
				}
				Close(Handle);
			}
			catch
			{}

			GC.SuppressFinalize(this);
		}

		~ALPLX_35()
		{
			Dispose();
		}

		#endregion Class Constructors/Destructors

		#region Property Definitions

		public static unsafe void Version(out char Major, out char Minor, out char Rev)
		{
			// Each part starts as '0', and the caller gets that for any part the native call
			// leaves unwritten.
			char  Maj = '0';
			char  Mnr = '0';
			char  Rv  = '0';

			RETURN_CODE rc = (RETURN_CODE) PlxSdkVersion(&Maj, &Mnr, &Rv);
			
			Major = Maj;
			Minor = Mnr;
			Rev = Rv;
		}

		public static long GetNumberofBoards()
		{
			long RetVal;

			// Any exception reports 0 boards, including DllNotFoundException when the PLX library
			// cannot be loaded.
			try
			{
				// Check the Device count
				DEVICE_LOCATION DevLoc;
				DevLoc.BusNumber = 0xff;
				DevLoc.SlotNumber = 0xff;
				DevLoc.VendorId = 6194;		//0x1832 
				DevLoc.DeviceId = -1;		/* search for all device ids */
				DevLoc.SerialNumber = new byte[12];
				DevLoc.SerialNumber[0] = 0;

				long RequestLimit = 80001; // Magic Value
				Find( ref DevLoc, ref RequestLimit );

				RetVal = RequestLimit;
			}
			catch
			{
				// return 0 aka no boards found
				RetVal = 0;
			}

			return RetVal;
		}

		public unsafe void SerialEepromRead(byte[] buffer)
		{
			RETURN_CODE rc;

			// The EEPROM is read as exactly 256 bytes. A null buffer throws NullReferenceException
			// here.
			if (buffer.Length != 256)
			{
				throw new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size.");
			}

			// fixed pins the array for the native call so the garbage collector cannot move it
			// mid-read.
			fixed( byte * pTest = buffer ) {
				rc = PlxSerialEepromRead( Handle, eEEPROM_TYPE.Eeprom93CS56, pTest, 256);	// Returns API code!
			}
		}

		/// <summary>
		/// Return the Status of a DMA Channel
		/// </summary>
		/// <param name="Channel"></param>
		/// <returns></returns>
		public RETURN_CODE DmaStatus(int Channel)
		{
			eDMA_CHANNEL Channel1;
			Channel1 = ConvertChan(Channel);
			return PlxDmaStatus(Handle, Channel1);
		}

		/// <summary>
		/// Open a DMA channel
		/// </summary>
		/// <param name="Channel"></param>
		/// <returns></returns>
		public unsafe RETURN_CODE DmaOpen(int Channel)
		{
			eDMA_CHANNEL Channel1;
			DMA_CHANNEL_DESC DmaDesc;

			Channel1 = ConvertChan(Channel);

			DmaDesc.Value1 = this.DMADesc;				// use the base property to set the DMA Mode,...
			DmaDesc.Value2 = 0;
			DmaDesc.DmaChannelPriority = eDMA_CHANNEL_PRIORITY.Rotational;

			return PlxDmaSglChannelOpen(Handle, Channel1, &DmaDesc);
		}

		/// <summary>
		/// Close a DMA Channel
		/// </summary>
		/// <param name="Channel"></param>
		/// <returns></returns>
		public RETURN_CODE DmaClose(int Channel)
		{
			eDMA_CHANNEL Channel1;

			Channel1 = ConvertChan(Channel);
			return PlxDmaSglChannelClose(Handle, Channel1);
		}
	
		/// <summary>
		/// Set the Command :Start,Stop,Pause,Resume of the DMA Channel given
		/// </summary>
		/// <param name="Channel"></param>
		/// <param name="Cmd"></param>
		/// <returns></returns>
		public RETURN_CODE DmaControl(int Channel, eDMA_COMMAND Cmd)
		{
			eDMA_CHANNEL Channel1;

			Channel1 = ConvertChan(Channel);
			
			return PlxDmaControl(Handle, Channel1, Cmd);
		}

		/// <summary>
		/// Reset the hardware board
		/// </summary>
		public void Reset()
		{
			PlxPciBoardReset(Handle);
		}

		public void SoftReset()
		{
			// not supported
		}

		/// <summary>
		/// Sets the DMA Descriptor
		/// </summary>
		public void SetDMADesc(int val)
		{
			this.DMADesc = val;				// use the base property to set the DMA Mode,...
		}

		/// <summary>
		/// Read data into the buffer passed in (using DMA) that should be Size big
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="Size"></param>
		public unsafe void DoDMATransferWithSize(byte[] buffer, int Size)
		{
			eDMA_CHANNEL Chan;
			DMA_TRANSFER_ELEMENT txe;
			// Size must not exceed buffer.Length, because the count goes to the board as it is.
			int TransferSize = Size;
			RETURN_CODE rc;

			// Closing and reopening channel 0 before each transfer makes a DMADesc changed by
			// SetDMADesc apply to this transfer.
			DmaClose(0);
			DmaOpen(0);

			fixed (byte *pBuffer = buffer)			// Fixed must be around the call to GC
			{										// or the garbage collector will move the Value
				txe = new DMA_TRANSFER_ELEMENT();
				txe.TransferCount = (uint)TransferSize;
				txe.LocalAddr = (uint)0x40;
				// Only the low 32 bits of the pinned buffer address are passed. PciAddrHigh stays
				// 0.
				txe.PciAddrLow= (uint)pBuffer;
				txe.Flags = 0x8;				//PLX_ALSHELL_TERMINAL_COUNT_INT_ENABLE
			
				Chan =  ConvertChan(0);
				PlxDmaSglTransfer(Handle, Chan, &txe, false);
			}

			// Any status other than ApiDmaDone aborts the channel after closing it and throws
			// exIDMA.
			rc = this.DmaStatus(0);
			this.DmaClose( 0 );

			if( rc != RETURN_CODE.ApiDmaDone )
			{
				this.DmaControl( 0, eDMA_COMMAND.DmaAbort );
				throw new exIDMA("DMA TimeOut");
			}
		}


		/// <summary>
		/// The caller owns buffer. It must stay valid and unmoved, and hold at least Size bytes,
		/// until this returns.
		/// </summary>
		public unsafe void DoDMATransferWithSize(void* buffer, int Size)
		{
			eDMA_CHANNEL Chan;
			DMA_TRANSFER_ELEMENT txe;
			int TransferSize = Size;
			RETURN_CODE rc;

			DmaClose(0);
			DmaOpen(0);
			
			txe = new DMA_TRANSFER_ELEMENT();
			txe.TransferCount = (uint)TransferSize;
			txe.LocalAddr = (uint)0x40;
			txe.PciAddrLow= (uint)buffer;
			txe.Flags = 0x8;				//PLX_ALSHELL_TERMINAL_COUNT_INT_ENABLE
			
			Chan =  ConvertChan(0);
			PlxDmaSglTransfer(Handle, Chan, &txe, false);

			rc = this.DmaStatus(0);
			this.DmaClose( 0 );

			if( rc != RETURN_CODE.ApiDmaDone )
			{
				this.DmaControl( 0, eDMA_COMMAND.DmaAbort );
				throw new exIDMA("DMA TimeOut");
			}
		}

		/// <summary>
		/// Write the buffer to the serial eeprom. 
		/// </summary>
		/// <param name="buffer"></param>
		public unsafe void SerialEepromWrite(byte[] buffer)
		{
			RETURN_CODE rc;

			// Writes exactly 256 bytes, the same size SerialEepromRead expects.
			if ((buffer.Length != 256))
			{
				throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size.");
			}

			fixed( byte * pTest = buffer ) {
				rc = PlxSerialEepromWrite(Handle, eEEPROM_TYPE.Eeprom93CS56, pTest,256);	// Returns API code!
			}
			if (rc != RETURN_CODE.ApiSuccess)
			{
				throw new exPLXEEPROM("SerialEepromWrite failed: " + rc.ToString());
			}
		}

		/// <summary>
		/// Clears bit 0 of the byte at offset 249 in the FPGA mapping. The other bits of that byte
		/// are kept.
		/// </summary>
		public unsafe void BurstOff()
		{
			*(byte*)(_FPGAMMaddr + 249) = (byte)(*(byte*)(_FPGAMMaddr + 249) & 0xfe);
		}


		/// <summary>
		/// Sets the same bit 0 at offset 249, again keeping the other bits.
		/// </summary>
		public unsafe void BurstOn()
		{
			*(byte*)(_FPGAMMaddr + 249) = (byte)(*(byte*)(_FPGAMMaddr + 249) | 0x01);
		}
		#endregion Property Definitions
	}
}
