/*
 * Wraps one PCI device reached through the native PlxApi521 library. The constructor finds the
 * board by index and opens it into the Device handle, which every later native call receives by
 * ref; Dispose or the finalizer closes it. Native return codes are translated into the program's
 * RETURN_CODE by ConvertReturnCode before callers see them. Public methods read or write the
 * 256-byte serial EEPROM as 32-bit words, reset the device, and pulse a control bit in BAR 0,
 * while the static GetNumberofBoards counts boards without opening any.
 */
using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsHardware.SupportHW
{

	public class GenericALPLX_52:IGenericALPLX, IDisposable
	{
		/// <summary>
		/// Filled by PlxPci_DeviceOpen in the constructor and passed by ref to every later native
		/// call, so it must stay valid until Dispose closes it.
		/// </summary>
		private DEVICE_OBJECT_52 Device;

		/// <summary>
		/// Cdecl entry points of the native library; ref and out struct parameters are passed as
		/// pointers to the native structures, so the struct layouts at the end of the class must
		/// match them field for field.
		/// </summary>
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_DeviceFind", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_DeviceFind(ref DEVICE_KEY_52 pDevice, sbyte DeviceNumber);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_DeviceOpen", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_DeviceOpen(ref DEVICE_KEY_52 pDevice, out DEVICE_OBJECT_52 pHandle);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_DeviceClose", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_DeviceClose(ref DEVICE_OBJECT_52 pDevice);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_DeviceReset", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlxPci_DeviceReset(ref DEVICE_OBJECT_52 pDevice);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_PciBarMap", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_PciBarMap(ref DEVICE_OBJECT_52 pDevice, sbyte BarIndex, ref UInt32 pVa);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_PciBarUnmap", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_PciBarUnmap(ref DEVICE_OBJECT_52 pDevice, UIntPtr pVa);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_EepromPresent", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern int PlxPci_EepromPresent(ref DEVICE_OBJECT_52 pDevice, RETURN_CODE_52* ret);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_EepromReadByOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_EepromReadByOffset (ref DEVICE_OBJECT_52 pDevice, Int16 offset, UIntPtr pBuff);
		[DllImport("PlxApi521.dll", EntryPoint = "PlxPci_PciRegisterRead", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern int PlxPci_PciRegisterRead(sbyte bus, sbyte slot, sbyte function, Int16 offset, RETURN_CODE_52* pRet);
		[DllImport("PlxApi521.Dll", EntryPoint = "PlxPci_EepromWriteByOffset", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_52 PlxPci_EepromWriteByOffset(ref DEVICE_OBJECT_52 pDevice, Int16 offset, UInt32 pBuff);

		/// <summary>
		/// Maps the three generic DMA commands to their native values; any other value throws
		/// exIDMA.
		/// </summary>
		private eDMA_COMMAND_52 ConvertCommand(eDMA_COMMAND cmd)
		{
			eDMA_COMMAND_52 ret;
			switch(cmd)
			{
				case eDMA_COMMAND.DmaPause:
					ret = eDMA_COMMAND_52.DmaPause;
					break;
				case eDMA_COMMAND.DmaResume:
					ret = eDMA_COMMAND_52.DmaResume;
					break;
				case eDMA_COMMAND.DmaAbort:
					ret = eDMA_COMMAND_52.DmaAbort;
					break;
				default:
					throw(new exIDMA("Invalid DMA command!"));
			}

			return ret;
		}
		/// <summary>
		/// Translates each native code, numbered from 512 upward, case by case rather than by
		/// number: for example, native ApiSuccess (512) becomes RETURN_CODE.ApiSuccess. Both SGL
		/// page errors, and any value outside the listed cases, become ApiFailed.
		/// </summary>
		private static RETURN_CODE ConvertReturnCode(RETURN_CODE_52 ret)
		{
			RETURN_CODE RetVal = (RETURN_CODE)ret;
			switch(ret)
			{
				case RETURN_CODE_52.ApiConfigAccessFailed:
					RetVal = RETURN_CODE.ApiConfigAccessFailed;
					break;
				case RETURN_CODE_52.ApiDmaChannelInvalid:
					RetVal = RETURN_CODE.ApiDmaChannelInvalid;
					break;
				case RETURN_CODE_52.ApiDmaChannelUnavailable:
					RetVal = RETURN_CODE.ApiDmaChannelUnavailable;
					break;
				case RETURN_CODE_52.ApiDmaCommandInvalid:
					RetVal = RETURN_CODE.ApiDmaChannelInvalid;
					break;
				case RETURN_CODE_52.ApiDmaDone:
					RetVal = RETURN_CODE.ApiDmaDone;
					break;
				case RETURN_CODE_52.ApiDmaInProgress:
					RetVal = RETURN_CODE.ApiDmaInProgress;
					break;
				case RETURN_CODE_52.ApiDmaInvalidChannelPriority:
					RetVal = RETURN_CODE.ApiDmaInvalidChannelPriority;
					break;
				case RETURN_CODE_52.ApiDmaPaused:
					RetVal = RETURN_CODE.ApiDmaPaused;
					break;
				case RETURN_CODE_52.ApiDmaSglPagesGetError:
					RetVal = RETURN_CODE.ApiFailed;
					break;
				case RETURN_CODE_52.ApiDmaSglPagesLockError:
					RetVal = RETURN_CODE.ApiFailed;
					break;
				case RETURN_CODE_52.ApiFailed:
					RetVal = RETURN_CODE.ApiFailed;
					break;
				case RETURN_CODE_52.ApiHSNotSupported:
					RetVal = RETURN_CODE.ApiHSNotSupported;
					break;
				case RETURN_CODE_52.ApiInsufficientResources:
					RetVal = RETURN_CODE.ApiInsufficientResources;
					break;
				case RETURN_CODE_52.ApiInvalidAccessType:
					RetVal = RETURN_CODE.ApiInvalidAccessType;
					break;
				case RETURN_CODE_52.ApiInvalidAddress:
					RetVal = RETURN_CODE.ApiInvalidAddress;
					break;
				case RETURN_CODE_52.ApiInvalidBusIndex:
					RetVal = RETURN_CODE.ApiInvalidBusIndex;
					break;
				case RETURN_CODE_52.ApiInvalidData:
					RetVal = RETURN_CODE.ApiInvalidData;
					break;
				case RETURN_CODE_52.ApiInvalidDeviceInfo:
					RetVal = RETURN_CODE.ApiInvalidDeviceInfo;
					break;
				case RETURN_CODE_52.ApiInvalidDriverVersion:
					RetVal = RETURN_CODE.ApiInvalidDriverVersion;
					break;
				case RETURN_CODE_52.ApiInvalidHandle:
					RetVal = RETURN_CODE.ApiInvalidHandle;
					break;
				case RETURN_CODE_52.ApiInvalidIndex:
					RetVal = RETURN_CODE.ApiInvalidIndex;
					break;
				case RETURN_CODE_52.ApiInvalidIopSpace:
					RetVal = RETURN_CODE.ApiInvalidIopSpace;
					break;
				case RETURN_CODE_52.ApiInvalidOffset:
					RetVal = RETURN_CODE.ApiInvalidOffset;
					break;
				case RETURN_CODE_52.ApiInvalidPciSpace:
					RetVal = RETURN_CODE.ApiInvalidPciSpace;
					break;
				case RETURN_CODE_52.ApiInvalidPowerState:
					RetVal = RETURN_CODE.ApiInvalidPowerState;
					break;
				case RETURN_CODE_52.ApiInvalidSize:
					RetVal = RETURN_CODE.ApiInvalidSize;
					break;
				case RETURN_CODE_52.ApiLastError:
					RetVal = RETURN_CODE.ApiLastError;
					break;
				case RETURN_CODE_52.ApiMuFifoEmpty:
					RetVal = RETURN_CODE.ApiMuFifoEmpty;
					break;
				case RETURN_CODE_52.ApiMuFifoFull:
					RetVal = RETURN_CODE.ApiMuFifoFull;
					break;
				case RETURN_CODE_52.ApiNoActiveDriver:
					RetVal = RETURN_CODE.ApiNoActiveDriver;
					break;
				case RETURN_CODE_52.ApiNullParam:
					RetVal = RETURN_CODE.ApiNullParam;
					break;
				case RETURN_CODE_52.ApiPowerDown:
					RetVal = RETURN_CODE.ApiPowerDown;
					break;
				case RETURN_CODE_52.ApiSuccess:
					RetVal = RETURN_CODE.ApiSuccess;
					break;
				case RETURN_CODE_52.ApiUnsupportedFunction:
					RetVal = RETURN_CODE.ApiUnsupportedFunction;
					break;
				case RETURN_CODE_52.ApiVPDNotSupported:
					RetVal = RETURN_CODE.ApiVPDNotSupported;
					break;
				case RETURN_CODE_52.ApiWaitCanceled:
					RetVal = RETURN_CODE.ApiWaitCanceled;
					break;
				case RETURN_CODE_52.ApiWaitTimeout:
					RetVal = RETURN_CODE.ApiWaitTimeout;
					break;
				default:
					RetVal = RETURN_CODE.ApiFailed;
					break;
			}
			return RetVal;
		}

		/// <summary>
		/// Static so that GetNumberofBoards can use it without an instance; the native call fills
		/// pDevice with the key of the device it locates.
		/// </summary>
		private static RETURN_CODE Find(ref DEVICE_KEY_52 pDevice, sbyte DeviceNumber)
		{
			RETURN_CODE RetVal = ConvertReturnCode(PlxPci_DeviceFind(ref pDevice,DeviceNumber));

			return RetVal;
		}
		private RETURN_CODE Open(ref DEVICE_KEY_52 pDevice, out DEVICE_OBJECT_52 pHandle )
		{
			RETURN_CODE ret = ConvertReturnCode(PlxPci_DeviceOpen (ref pDevice,out pHandle ));
			return ret;
		}
		private RETURN_CODE Close(ref DEVICE_OBJECT_52 pDevice )
		{
			return ConvertReturnCode(PlxPci_DeviceClose(ref pDevice));
		}
		private RETURN_CODE BarMap(ref DEVICE_OBJECT_52 pDevice, sbyte BarIndex, ref UInt32 pVa)
		{
			RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarMap( ref pDevice, BarIndex, ref pVa ));
			return ret;
		}
		/// <summary>
		/// Pins pVa and hands its address to the native unmap; ApiInvalidAddress throws exHardware,
		/// and every other code is returned to the caller.
		/// </summary>
		unsafe private RETURN_CODE BarUnmap(ref DEVICE_OBJECT_52 pDevice, ref UInt32 pVa)
		{
			fixed (UInt32 *ppVa = & pVa) 
			{
				RETURN_CODE ret =ConvertReturnCode (PlxPci_PciBarUnmap(ref pDevice, (UIntPtr)(void*)ppVa));
				if(ret == RETURN_CODE.ApiInvalidAddress)
					throw new exHardware("Invalid Address in BarUnMap");
				return ret;
			}
		}

		public GenericALPLX_52():this(0) {}
		/// <summary>
		/// BoardNumber is truncated to sbyte for Find; the embedded arrays are sized to the
		/// SizeConst lengths declared in DEVICE_OBJECT_52.
		/// </summary>
		public GenericALPLX_52(long BoardNumber)
		{
			Device = new DEVICE_OBJECT_52();
			Device.PciBar = new PLX_PCI_BAR_PROP_52[6];
			Device.PciBarVa = new UInt64[6];
			Device.BarMapRef    = new sbyte[6];
			Device.Reserved    = new UInt32[8];


			// The same all-ones tag and -1 fields are used in GetNumberofBoards, so both search
			// with identical criteria.
			DEVICE_KEY_52 Key = new DEVICE_KEY_52();
			Key.IsValidTag   = (UInt32)0xffffffff;
			Key.bus          = -1;
			Key.slot         = -1;
			Key.function     = -1;
			Key.VendorId     = -1;
			Key.DeviceId     = -1;
			Key.SubVendorId  = -1;
			Key.SubDeviceId  = -1;
			Key.Revision     = -1;
			Key.ApiIndex     = -1;
			Key.DeviceNumber = -1;

			// Find picks the BoardNumber-th device it returns. A failure, or a key whose ApiIndex
			// comes back as 9, throws exPLXNotFound; these are the same devices GetNumberofBoards
			// leaves out of its count, although they still occupy an index.
			RETURN_CODE rc = Find(ref Key, (sbyte)BoardNumber);
			if(rc != RETURN_CODE.ApiSuccess)
				throw new exPLXNotFound();
			if(Key.ApiIndex == 9)
				throw new exPLXNotFound();

			// Open fills Device through its out parameter, replacing the struct and arrays
			// allocated above.
			rc = Open(ref Key, out Device);
			if(rc != RETURN_CODE.ApiSuccess)
				throw new exPLXOpenFailed();

			if(rc != RETURN_CODE.ApiSuccess)
				throw new exPLXResetFailed();
		}

		/// <summary>
		/// Errors from Close are swallowed, and SuppressFinalize stops the finalizer from closing
		/// again after an explicit Dispose.
		/// </summary>
		public void Dispose()
		{
			try{Close(ref Device);}catch{}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes the handle through Dispose when the owner never called it.
		/// </summary>
		~GenericALPLX_52()
		{
			Dispose();
		}

		/// <summary>
		/// Probes indices 0, 1, 2 and so on until Find fails; every success advances the index, but
		/// only keys whose ApiIndex is not 9 are counted. For example, if indices 0 to 2 succeed,
		/// index 1 has ApiIndex 9 and index 3 fails, the result is 2. Any exception, such as the
		/// library failing to load, makes the result 0.
		/// </summary>
		static public long GetNumberofBoards()
		{
			long NumberofBoards = 0;

			try
			{
				RETURN_CODE rc = RETURN_CODE.ApiSuccess;
				int i = 0;

				while(rc == RETURN_CODE.ApiSuccess)
				{
					DEVICE_KEY_52 Key = new DEVICE_KEY_52();
					Key.IsValidTag   = (UInt32)0xffffffff;
					Key.bus          = -1;
					Key.slot         = -1;
					Key.function     = -1;
					Key.VendorId     = -1;
					Key.DeviceId     = -1;
					Key.SubVendorId  = -1;
					Key.SubDeviceId  = -1;
					Key.Revision     = -1;
					Key.ApiIndex     = -1;
					Key.DeviceNumber = -1;

					rc = Find(ref Key, (sbyte)i);
					if(rc == RETURN_CODE.ApiSuccess)
					{
						i++;
						if(Key.ApiIndex!=9)
							NumberofBoards++;
					}
				}
			}
			catch{NumberofBoards = 0;}

			return NumberofBoards;
		}

	
		/// <summary>
		/// Reads size bytes as 32-bit words at byte offsets 0, 4, 8 and so on, so size must be a
		/// multiple of 4 and no larger than pBuff. The bytes are reordered: a word 0xAABBCCDD is
		/// stored as BB, AA, DD, CC. The first failing read throws exPLXEEPROM.
		/// </summary>
		unsafe private void SerialRead(byte[] pBuff, int size)
		{
			UInt32 data = 0;
			for(Int16 addr = 0; addr < size; addr += 4)
			{
				if(PlxPci_EepromReadByOffset(ref Device, addr, (UIntPtr)(void*)(&data)) != RETURN_CODE_52.ApiSuccess)
					throw new exPLXEEPROM("EEPROM read failed in SerialRead.");
				pBuff[addr]   = (byte)((data & 0x00ff0000)>>16);
				pBuff[addr+1] = (byte)((data & 0xff000000)>>24);
				pBuff[addr+2] = (byte)((data & 0x000000ff));
				pBuff[addr+3] = (byte)((data & 0x0000ff00)>>8);
			}
		}
		/// <summary>
		/// Packs each group of four bytes in the inverse order to SerialRead: bytes BB, AA, DD, CC
		/// become the word 0xAABBCCDD, so a buffer read and then written back reproduces the same
		/// EEPROM words.
		/// </summary>
		private void SerialWrite(byte[] pBuff, int size)
		{
			UInt32 buffer;
			for(Int16 addr = 0;addr < size;addr += 4)
			{
				buffer   = (UInt32)pBuff[addr] << 16;
				buffer  += (UInt32)pBuff[addr+1] << 24;
				buffer  += (UInt32)pBuff[addr+2];
				buffer  += (UInt32)pBuff[addr+3] << 8;
				if(PlxPci_EepromWriteByOffset(ref Device,addr,buffer) != RETURN_CODE_52.ApiSuccess)
					throw new exPLXEEPROM("EEPROM write failed in SerialWrite.");
			}
		}

		/// <summary>
		/// Only 256-byte buffers are accepted, which is 64 words at offsets 0 to 252.
		/// </summary>
		public void SerialEepromRead(byte[] buffer)
		{
			if(buffer.Length !=256)
				throw new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size.");
			SerialRead(buffer,256);
		}
		/// <summary>
		/// The write stops at the first failing word with exPLXEEPROM, so the words before it have
		/// already been written.
		/// </summary>
		public void SerialEepromWrite(byte[] buffer)
		{
			if(buffer.Length !=256)
				throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size.");
			SerialWrite(buffer,256);
		}

		/// <summary>
		/// The native reset returns nothing, so no failure can be reported here.
		/// </summary>
		public void Reset()
		{
			PlxPci_DeviceReset(ref Device);
		}

		/// <summary>
		/// Maps BAR 0, sets bit 0x20 in the byte at offset 0x6f, writes the original byte back, and
		/// then unmaps. A failed map throws exPLXBarMapFailed before any register is touched.
		/// </summary>
		unsafe public void ReloadConfigRegisters()
		{
			UInt32 pBar = 0;
			RETURN_CODE rc = BarMap(ref this.Device, (sbyte)0, ref pBar);
			if(rc != RETURN_CODE.ApiSuccess)
				throw new exPLXBarMapFailed();

			byte *Bar0 = (byte *)pBar;
			
		
			// temp keeps the byte exactly as read, so the third write restores it in full after
			// the bit has been pulsed.
			byte temp = *(Bar0+0x6f);//crntl_sts
			*(Bar0+0x6f) = (byte)(0x20 | temp); //reload 

			*(Bar0+0x6f) = temp;
		
			pBar =(UInt32)Bar0;
				BarUnmap(ref this.Device, ref pBar);
		}

		/// <summary>
		/// The field order and widths must match the native device key, because the struct is
		/// passed by ref to Find and Open.
		/// </summary>
		private struct DEVICE_KEY_52
		{
			public UInt32 IsValidTag;
			public sbyte bus;
			public sbyte slot;
			public sbyte function;
			public Int16 VendorId;
			public Int16 DeviceId;
			public Int16 SubVendorId;
			public Int16 SubDeviceId;
			public sbyte Revision;
			public sbyte ApiIndex;
			public sbyte DeviceNumber;
		}

		/// <summary>
		/// Passed by ref to every native call; the ByValArray lengths (6, 6, 6, 8) fix the sizes of
		/// the inline arrays, which is why the constructor allocates arrays of exactly those
		/// lengths.
		/// </summary>
		private struct DEVICE_OBJECT_52
		{
			public UInt32 IsValidTag;
			public ePlxApiMethod ApiMethod;
			public DEVICE_KEY_52 Key;
			public IntPtr hDevice;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public PLX_PCI_BAR_PROP_52[] PciBar;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public UInt64[] PciBarVa;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public sbyte[] BarMapRef;
			public UInt32 PlxChipType;
			public sbyte PlxRevision;
			private PHYSICAL_MEM_52 CommonBuffer;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public UInt32[] Reserved;
		}

		/// <summary>
		/// Embedded in DEVICE_OBJECT_52 only to keep its native layout.
		/// </summary>
		private struct PHYSICAL_MEM_52
		{
			public UInt64 UserAddr;
			public UInt64 PhysicalAddr;
			public UInt64 CpuPhysical;
			public UInt32 Size;
		}

		/// <summary>
		/// Element type of the six-entry PciBar array in DEVICE_OBJECT_52.
		/// </summary>
		private struct PLX_PCI_BAR_PROP_52
		{
			public UInt32 BarValue;
			public UInt64 Physical;
			public UInt64 Size;
			public sbyte BITS;
		}

		/// <summary>
		/// These numbers must equal the values the library returns, because ConvertReturnCode
		/// switches on them.
		/// </summary>
		private enum RETURN_CODE_52 : int
		{
			ApiSuccess = 512,
			ApiFailed = 513,
			ApiNullParam = 514,
			ApiUnsupportedFunction = 515,
			ApiNoActiveDriver = 516,
			ApiConfigAccessFailed = 517,
			ApiInvalidDeviceInfo = 518,
			ApiInvalidDriverVersion = 519,
			ApiInvalidOffset = 520,
			ApiInvalidData = 521,
			ApiInvalidSize = 522,
			ApiInvalidAddress = 523,
			ApiInvalidAccessType = 524,
			ApiInvalidIndex = 525,
			ApiInvalidPowerState = 526,
			ApiInvalidIopSpace = 527,
			ApiInvalidHandle = 528,
			ApiInvalidPciSpace = 529,
			ApiInvalidBusIndex = 530,
			ApiInsufficientResources = 531,
			ApiWaitTimeout = 532,
			ApiWaitCanceled = 533,
			ApiDmaChannelUnavailable = 534,
			ApiDmaChannelInvalid = 535,
			ApiDmaDone = 536,
			ApiDmaPaused = 537,
			ApiDmaInProgress = 538,
			ApiDmaCommandInvalid = 539,
			ApiDmaInvalidChannelPriority = 540,
			ApiDmaSglPagesGetError = 541,
			ApiDmaSglPagesLockError = 542,
			ApiMuFifoEmpty = 543,
			ApiMuFifoFull = 544,
			ApiPowerDown = 545,
			ApiHSNotSupported = 546,
			ApiVPDNotSupported = 547,
			ApiLastError = 548
		}

		/// <summary>
		/// Native DMA command values that ConvertCommand produces.
		/// </summary>
		public enum eDMA_COMMAND_52 : int
		{
			DmaPause = 0,
			DmaResume = 1,
			DmaAbort = 2
		}

		/// <summary>
		/// Type of the ApiMethod field in DEVICE_OBJECT_52.
		/// </summary>
		private enum ePlxApiMethod : int
		{
			PLX_API_METHOD_DRIVER = 0,
			PLX_API_METHOD_I2C_AARDVARK = 1
		}
	}
}
