/*
 * Wraps one board found through the native PlxApi631 library. The constructor finds the board by
 * index, opens it, maps BAR 3 and BAR 0 into the process, and copies 21 PCI configuration dwords
 * into _PciConfigRegs; Dispose unmaps both BARs and closes the device. Every later native call
 * takes the single Device struct filled by the open call, so the DMA, EEPROM, reset and burst
 * methods rely on the constructor having succeeded. Native return codes pass through
 * ConvertReturnCode before callers see them. DMA transfers always use channel 0 and reopen it each
 * time with the DMADesc value, which SetDMADesc can change between transfers.
 */
using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsHardware.SupportHW
{
	public class ALPLX_63 : ALPLX_Base, IPlx, ISizedRegister,IDisposable
	{
		/// <summary>
		/// Filled by PlxPci_DeviceOpen in the constructor and then passed by ref to every native
		/// call. The constructor first allocates its array fields to the sizes the MarshalAs
		/// attributes declare, 6 and 8.
		/// </summary>
		private DEVICE_OBJECT_63 Device;

		#region P/Invoke imports...
		/// <summary>
		/// All imports use the Cdecl convention. Their RETURN_CODE_63 results are raw native codes;
		/// methods either compare them directly or pass them through ConvertReturnCode.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DeviceFind(ref DEVICE_KEY_63 pDevice, sbyte DeviceNumber);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DeviceOpen(ref DEVICE_KEY_63 pDevice, out DEVICE_OBJECT_63 pHandle);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DeviceClose(ref DEVICE_OBJECT_63 pDevice);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void PlxPci_DeviceReset(ref DEVICE_OBJECT_63 pDevice);

		/// <summary>
		/// Writes the process virtual address of the chosen BAR into pVa; the constructor casts
		/// that value to a byte pointer.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_PciBarMap(ref DEVICE_OBJECT_63 pDevice, sbyte BarIndex, ref UIntPtr pVa);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_PciBarUnmap(ref DEVICE_OBJECT_63 pDevice, ref UIntPtr pVa);


		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaStatus(ref DEVICE_OBJECT_63 pDevice, sbyte Channel);

		
		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaChannelClose(ref DEVICE_OBJECT_63 pDevice, sbyte Channel);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaChannelOpen(ref DEVICE_OBJECT_63 pDevice, sbyte Channel, ref DMA_CHANNEL_PROP_63 pDesc);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaControl(ref DEVICE_OBJECT_63 pDevice, sbyte Channel, eDMA_COMMAND_63 cmd);

		/// <summary>
		/// Takes the transfer description by pointer, so the transfer methods build DMA_PARAMS_63
		/// as a local and pass its address. Both pass a timeout of 1000.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern RETURN_CODE_63 PlxPci_DmaTransferUserBuffer(ref DEVICE_OBJECT_63 pDevice, sbyte Channel, DMA_PARAMS_63 *pTrans, UInt64 timeout);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern int PlxPci_EepromPresent(ref DEVICE_OBJECT_63 pDevice, RETURN_CODE_63 *ret);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_EepromReadByOffset(ref DEVICE_OBJECT_63 pDevice, Int16 offset, UIntPtr pBuff);

		/// <summary>
		/// Reads a configuration dword by bus, slot and function rather than through the open
		/// Device. The value comes back as the result and the status goes out through pRet.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern int PlxPci_PciRegisterRead(sbyte bus, sbyte slot, sbyte function, Int16 offset, RETURN_CODE_63 *pRet);

		[DllImport("PlxApi631.Dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_EepromWriteByOffset(ref DEVICE_OBJECT_63 pDevice, Int16 offset, UInt32 pBuff);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_63 pDevice, Int16 offset, Int32 value);

		[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
		unsafe private static extern int PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_63 pDevice, Int16 offset,RETURN_CODE_63 *pRet);


		#endregion

		#region structures & enumerations...
		/// <summary>
		/// Search key for PlxPci_DeviceFind. The constructor and GetNumberofBoards fill it
		/// identically: VendorId gets a fixed value and most other fields get -1, 0xFFFF or all
		/// ones. The found device's fields are written back into it, and the callers then read
		/// ApiIndex, bus and slot from it.
		/// </summary>
		private struct DEVICE_KEY_63
		{
			/* PCI Location */
			public UInt32 IsValidTag;   /* Structure initialization
										   verification tag          */
			public sbyte bus;              /* PCI Bus Number           */
			public sbyte slot;          /* PCI Slot Number          */
			public sbyte function;      /* PCI Function Number      */

			/* PCI Device/Vendor IDs */
			public UInt16 VendorId;     /* PCI Vendor ID            */
			public UInt16 DeviceId;     /* PCI Device ID            */
			public UInt16 SubVendorId;  /* PCI Sub-Vendor ID        */
			public UInt16 SubDeviceId;  /* PCI Sub-Device ID        */
			public sbyte Revision;      /* PCI Device Revision      */
			public UInt16 PlxChip;      /* PLX Chip Type            */
			public sbyte PlxRevision;   /* PLX Chip Revision        */

			/* Device API Interface Summary */
			public sbyte ApiIndex;      /* Index of API interface
							   driver                         */
			public sbyte DeviceNumber;  /* Supplied Device Number
										   for driver             */
			public sbyte ApiMode;       /* API Method of Communication
										   to Device                 */
			public sbyte PlxPort;       /* PLX Chip PCIe Downstream Port #*/
			public sbyte NTPortType;    /* Type of NT Port (FALSE=Link, 
										   TRUE=Virtual)             */
			public sbyte NTPortNum;     /* NT Port # for this Device */
			public UInt32 ApiInternal0; /* Internal use only         */
			public UInt32 ApiInternal1; /* Internal use only         */
		};

		/// <summary>
		/// Built anew by DmaOpen for each open. Every field is zero except Value1, which carries
		/// DMADesc.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DMA_CHANNEL_PROP_63
		{
			public Int32 Flags8600;                // bit0:   EOT Stop
												   // bit1:   EOT Link
												   // bit2:   EOT Interrupt
												   // bit3:   EOT Stop Immed
												   // bit4:   Terminal Count
												   // bit5:   Fast Termination
												   // bit6:   No Refire
												   // bit7:   Clear CA
												   // bit8:   Xmit EOT Word
												   // bit9:   Enable Abort Int
												   // bit10:  DREQ Pin Mode
												   // bit11:  DREQ Polarity
												   // bit12:  DREQ Pin Mode
												   // bit13:  DREQ Polarity
												   // bit15:  Transfer Mode

												   // bit30:  Priority Mode (TRUE = Rotational, FALSE = Fixed)
												   // bit31:  API will open channel only if unowned/available 

			public byte DescriptorPoolTime;    // Upper-bound wait latency for
												   // reusing free buffers

			public byte MaxDescriptorFetch;    // Descriptors to pre-fetch.
												   // Limits latency of using Immediate start
												   // for polled mode DMA
												   // Valid values are 1 to 16

			public UInt16 ReadReqDelayClocks;   // Delay betwen read requests

			public Int32 Value1;            /* Value stored in DCR register */
		};

		/// <summary>
		/// The transfer methods set only ByteCount, LocalAddr, UserVa and Direction; the other
		/// fields stay zero from the default constructor.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DMA_PARAMS_63
		{
			public UInt64 UserVa;
			public UInt64 AddrSource;
			public UInt64 AddrDest;
			public UInt64 PciAddr;
			public UInt32 LocalAddr;
			public UInt32 ByteCount;
			public ePLX_DMA_DIR Direction;
			public UInt32 Flags;
		};

		/// <summary>
		/// Passed by reference to every native call, so the field order and the ByValArray sizes
		/// must match the native layout byte for byte.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DEVICE_OBJECT_63
		{
			public UInt32 IsValidTag;
			public DEVICE_KEY_63 Key;
			public IntPtr hDevice;

			// *show array of 6 PCI_BAR_INFO
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public PLX_PCI_BAR_PROP_63[] PciBar;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public UInt64[] PciBarVa;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public sbyte[] BarMapRef;
			private PHYSICAL_MEM_63 CommonBuffer;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public UInt32[] Reserved;
		};

		[StructLayout(LayoutKind.Sequential)]
		private struct PHYSICAL_MEM_63
		{
			public UInt64 UserAddr;
			public UInt64 PhysicalAddr;
			public UInt64 CpuPhysical;
			public UInt32 Size;
		};

		[StructLayout(LayoutKind.Sequential)]
		private struct PLX_PCI_BAR_PROP_63
		{
			public UInt32 BarValue;
			public UInt64 Physical;
			public UInt64 Size;
			public sbyte BITS;
		};

		/// <summary>
		/// Codes start at 0x200 and rise by one per member. Each value therefore depends on its
		/// position, and inserting or reordering a member shifts every later code.
		/// </summary>
		private enum RETURN_CODE_63
		{
			ApiSuccess = 0x200, // <= status is ok
			ApiFailed,                                // <= generic failure
			ApiNullParam,
			ApiUnsupportedFunction,                   // driver does not support this function
			ApiNoActiveDriver,                        // driver cannot be found
			ApiConfigAccessFailed,                    // driver could not access device configuration registers
			ApiInvalidDeviceInfo,
			ApiInvalidDriverVersion,                  // the SDK version is newer than the driver
			ApiInvalidOffset,                         // the supplied offset is not valid
			ApiInvalidData,                           // the data that has been provided is not vaild
			ApiInvalidSize,
			ApiInvalidAddress,                        // the address that has been provided is not valid
			ApiInvalidAccessType,                     // Invalid access type
			ApiInvalidIndex,                          // Index is not valid
			ApiInvalidPowerState,
			ApiInvalidIopSpace,
			ApiInvalidHandle,
			ApiInvalidPciSpace,                       // the address supplied did not fall within the PCI range
			ApiInvalidBusIndex,                       // an invalid bus was supplied do the the function could not access it.
			ApiInsufficientResources,                 // an operation failed because the windows system did not have enough resources to complete the call
			ApiWaitTimeout,
			ApiWaitCanceled,
			ApiDmaChannelUnavailable,
			ApiDmaChannelInvalid,
			ApiDmaDone,
			ApiDmaPaused,
			ApiDmaInProgress,
			ApiDmaCommandInvalid,
			ApiDmaInvalidChannelPriority,
			ApiDmaSglPagesGetError,
			ApiDmaSglPagesLockError,
			ApiMuFifoEmpty,
			ApiMuFifoFull,
			ApiPowerDown,
			ApiHSNotSupported,
			ApiVPDNotSupported,
			ApiLastError,                             // <= status is no good

		};

		/// <summary>
		/// The two pairs of names share the values 0 and 1. The transfer methods use
		/// PLX_DMA_LOC_TO_PCI, which is 1.
		/// </summary>
		private enum ePLX_DMA_DIR
		{
			PLX_DMA_PCI_TO_LOC = 0,
			PLX_DMA_LOC_TO_PCI = 1,
			PLX_DMA_USER_TO_PCI = 0,
			PLX_DMA_PCI_TO_USER = 1
		};


		public enum eDMA_COMMAND_63
		{
			DmaPause = 0,            /* Pause  DMA Transfer (waits for end of current block transfer)   */
			DmaPauseImmediate,       /* Pause  DMA Immediately                                          */
			DmaResume,               /* Resume DMA transfer                                             */
			DmaAbort                 /* Abort  DMA Engine                                               */
		}

		private enum ePlxApiMethod
		{
			PLX_API_METHOD_DRIVER = 0,  // Access via driver (using PlxSdk.sys)
			PLX_API_METHOD_I2C_AARDVARK    // Access via external AARDVARK interface
		};
		#endregion

		#region helper methods

		/// <summary>
		/// Only pause, resume and abort have a mapping. Any other shared command throws exIDMA
		/// before a native call is made.
		/// </summary>
		private eDMA_COMMAND_63 ConvertCommand(eDMA_COMMAND cmd)
		{
			switch(cmd)
			{
				case eDMA_COMMAND.DmaPause:
					return eDMA_COMMAND_63.DmaPause;
				case eDMA_COMMAND.DmaResume:
					return eDMA_COMMAND_63.DmaResume;
				case eDMA_COMMAND.DmaAbort:
					return eDMA_COMMAND_63.DmaAbort;
				default:
					throw new exIDMA("Invalid DMA command!");
			}
		}

		/// <summary>
		/// Maps each native member to the shared enum by name rather than by number. Both SGL page
		/// errors, and any value outside the native enum, become ApiFailed.
		/// </summary>
		private static RETURN_CODE ConvertReturnCode(RETURN_CODE_63 ret)
		{
			RETURN_CODE rVal = (RETURN_CODE)ret;

			switch (ret)
			{
				case RETURN_CODE_63.ApiConfigAccessFailed:
					rVal = RETURN_CODE.ApiConfigAccessFailed;
					break;
				case RETURN_CODE_63.ApiDmaChannelInvalid:
					rVal = RETURN_CODE.ApiDmaChannelInvalid;
					break;
				case RETURN_CODE_63.ApiDmaChannelUnavailable:
					rVal = RETURN_CODE.ApiDmaChannelUnavailable;
					break;
				case RETURN_CODE_63.ApiDmaCommandInvalid:
					rVal = RETURN_CODE.ApiDmaChannelInvalid;
					break;
				case RETURN_CODE_63.ApiDmaDone:
					rVal = RETURN_CODE.ApiDmaDone;
					break;
				case RETURN_CODE_63.ApiDmaInProgress:
					rVal = RETURN_CODE.ApiDmaInProgress;
					break;
				case RETURN_CODE_63.ApiDmaInvalidChannelPriority:
					rVal = RETURN_CODE.ApiDmaInvalidChannelPriority;
					break;
				case RETURN_CODE_63.ApiDmaPaused:
					rVal = RETURN_CODE.ApiDmaPaused;
					break;
				case RETURN_CODE_63.ApiDmaSglPagesGetError:
					rVal = RETURN_CODE.ApiFailed;
					break;
				case RETURN_CODE_63.ApiDmaSglPagesLockError:
					rVal = RETURN_CODE.ApiFailed;
					break;
				case RETURN_CODE_63.ApiFailed:
					rVal = RETURN_CODE.ApiFailed;
					break;
				case RETURN_CODE_63.ApiHSNotSupported:
					rVal = RETURN_CODE.ApiHSNotSupported;
					break;
				case RETURN_CODE_63.ApiInsufficientResources:
					rVal = RETURN_CODE.ApiInsufficientResources;
					break;
				case RETURN_CODE_63.ApiInvalidAccessType:
					rVal = RETURN_CODE.ApiInvalidAccessType;
					break;
				case RETURN_CODE_63.ApiInvalidAddress:
					rVal = RETURN_CODE.ApiInvalidAddress;
					break;
				case RETURN_CODE_63.ApiInvalidBusIndex:
					rVal = RETURN_CODE.ApiInvalidBusIndex;
					break;
				case RETURN_CODE_63.ApiInvalidData:
					rVal = RETURN_CODE.ApiInvalidData;
					break;
				case RETURN_CODE_63.ApiInvalidDeviceInfo:
					rVal = RETURN_CODE.ApiInvalidDeviceInfo;
					break;
				case RETURN_CODE_63.ApiInvalidDriverVersion:
					rVal = RETURN_CODE.ApiInvalidDriverVersion;
					break;
				case RETURN_CODE_63.ApiInvalidHandle:
					rVal = RETURN_CODE.ApiInvalidHandle;
					break;
				case RETURN_CODE_63.ApiInvalidIndex:
					rVal = RETURN_CODE.ApiInvalidIndex;
					break;
				case RETURN_CODE_63.ApiInvalidIopSpace:
					rVal = RETURN_CODE.ApiInvalidIopSpace;
					break;
				case RETURN_CODE_63.ApiInvalidOffset:
					rVal = RETURN_CODE.ApiInvalidOffset;
					break;
				case RETURN_CODE_63.ApiInvalidPciSpace:
					rVal = RETURN_CODE.ApiInvalidPciSpace;
					break;
				case RETURN_CODE_63.ApiInvalidPowerState:
					rVal = RETURN_CODE.ApiInvalidPowerState;
					break;
				case RETURN_CODE_63.ApiInvalidSize:
					rVal = RETURN_CODE.ApiInvalidSize;
					break;
				case RETURN_CODE_63.ApiLastError:
					rVal = RETURN_CODE.ApiLastError;
					break;
				case RETURN_CODE_63.ApiMuFifoEmpty:
					rVal = RETURN_CODE.ApiMuFifoEmpty;
					break;
				case RETURN_CODE_63.ApiMuFifoFull:
					rVal = RETURN_CODE.ApiMuFifoFull;
					break;
				case RETURN_CODE_63.ApiNoActiveDriver:
					rVal = RETURN_CODE.ApiNoActiveDriver;
					break;
				case RETURN_CODE_63.ApiNullParam:
					rVal = RETURN_CODE.ApiNullParam;
					break;
				case RETURN_CODE_63.ApiPowerDown:
					rVal = RETURN_CODE.ApiPowerDown;
					break;
				case RETURN_CODE_63.ApiSuccess:
					rVal = RETURN_CODE.ApiSuccess;
					break;
				case RETURN_CODE_63.ApiUnsupportedFunction:
					rVal = RETURN_CODE.ApiUnsupportedFunction;
					break;
				case RETURN_CODE_63.ApiVPDNotSupported:
					rVal = RETURN_CODE.ApiVPDNotSupported;
					break;
				case RETURN_CODE_63.ApiWaitCanceled:
					rVal = RETURN_CODE.ApiWaitCanceled;
					break;
				case RETURN_CODE_63.ApiWaitTimeout:
					rVal = RETURN_CODE.ApiWaitTimeout;
					break;
				default:
					rVal = RETURN_CODE.ApiFailed;
					break;
			}

			return rVal;
		}

		/// <summary>
		/// GetNumberofBoards calls this with increasing DeviceNumber until it stops returning
		/// ApiSuccess. On success the key is filled in place, which is why it is passed by ref.
		/// </summary>
		private static RETURN_CODE Find(ref DEVICE_KEY_63 pDevice, sbyte DeviceNumber)
		{
			return ConvertReturnCode(PlxPci_DeviceFind(ref pDevice, DeviceNumber));
		}
		
		/// <summary>
		/// Fills pHandle with the device object that every later call on this instance uses.
		/// </summary>
		private RETURN_CODE Open(ref DEVICE_KEY_63 pDevice, out DEVICE_OBJECT_63 pHandle)
		{
			RETURN_CODE ret=ConvertReturnCode(PlxPci_DeviceOpen(ref pDevice,out pHandle));
			return ret;
		}
		private RETURN_CODE Close(ref DEVICE_OBJECT_63 pDevice)
		{
			return ConvertReturnCode(PlxPci_DeviceClose(ref pDevice));
		}

		private RETURN_CODE BarMap(ref DEVICE_OBJECT_63 pDevice, sbyte BarIndex, ref UIntPtr pVa)
		{
			RETURN_CODE ret= ConvertReturnCode(PlxPci_PciBarMap(ref pDevice, BarIndex, ref pVa));
			return ret;
		}

		/// <summary>
		/// ApiInvalidAddress becomes an exHardware exception and other codes are returned. Dispose
		/// swallows the exception and discards the result.
		/// </summary>
		private RETURN_CODE BarUnmap(ref DEVICE_OBJECT_63 pDevice, UIntPtr pVa)
		{
			RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarUnmap(ref pDevice, ref pVa));
			if (ret == RETURN_CODE.ApiInvalidAddress)
			{
				throw new exHardware("Invalid Address in BarUnMap");
			}
			return ret;
		}
		#endregion

		#region debug
		/// <summary>
		/// Formats 256 bytes from A as 16 rows of 16 hex bytes, each row prefixed by its offset in
		/// three hex digits. For example, after j = 7 it appends "- ", and after j = 15 it appends
		/// a newline and "010: ". A must point to at least 256 readable bytes.
		/// </summary>
		public unsafe string DumpRegs(UIntPtr A)
		{
			int j;
			byte * b = (byte *)(void *)A;
			string S;
			S = "000: ";
			for (j = 0; j < 256; j++)
			{
				S += (b[j].ToString("X2")) + " ";
				if (((j + 1) % 8) == 0 && (((j + 1) % 16) != 0))
				{
					S += "- ";
				}
				if (((j + 1) % 16) == 0)
				{
					S += "\n";
					// The last row, j = 255, gets its newline but no new prefix, so the dump does
					// not end with a bare "100: ".
					if (j < 255)
					{
						S += (j + 1).ToString("X3") + ": ";
					}
				}
			}
			return S;
		}
		#endregion

		#region Const & Dest

		/// <summary>
		/// Opens the board with index 0.
		/// </summary>
		public ALPLX_63() : this(0) { }
        /// <summary>
        /// Throws a specific exception at the first failing step: exPLXNotFound for a failed or
        /// rejected search, exPLXOpenFailed for the open, and exPLXBarMapFailed for either mapping.
        /// </summary>
        public unsafe ALPLX_63(long BoardNumber)
        {
            Device.PciBar = new PLX_PCI_BAR_PROP_63[6];
            Device.PciBarVa = new UInt64[6];
            Device.BarMapRef = new sbyte[6];
            Device.Reserved = new UInt32[8];

            RETURN_CODE ret;
            DEVICE_KEY_63 Key = new DEVICE_KEY_63();
            Key.IsValidTag = UInt32.MaxValue;
            Key.bus = Key.slot = Key.function = -1;
            Key.VendorId = 0x1832;
            Key.DeviceId = 0xFFFF;
            Key.SubVendorId = Key.SubDeviceId = 0xFFFF;
            Key.Revision = Key.ApiIndex = Key.DeviceNumber = -1;

            // The cast keeps only the low 8 bits of BoardNumber, so 128 wraps to -128 and 256
            // becomes 0.
            ret = Find(ref Key, (sbyte)BoardNumber);

            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXNotFound();
            }

            // A device found with ApiIndex 0x09 is refused with the same exception as a failed
            // search.
            if (Key.ApiIndex == 0x09)
            {
                throw new exPLXNotFound();
            }

            ret = Open(ref Key, out Device);

            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXOpenFailed();
            }

            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXResetFailed();
            }

            // BAR 3 becomes the FPGA base, _FPGAMMaddr and _MemoryMapAddress, and BurstOn and
            // BurstOff write through it. BAR 0 becomes _PLXMMaddr and _PLXMemoryMapAddress.
            UIntPtr addr = UIntPtr.Zero;
            ret = BarMap(ref Device, (sbyte)3, ref addr);
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXBarMapFailed();
            }
            _FPGAMMaddr = (Byte*)(void*)(UIntPtr)addr;

            addr = UIntPtr.Zero;
            ret = BarMap(ref Device, (sbyte)0, ref addr);
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXBarMapFailed();
            }
            _PLXMMaddr = (Byte*)(void*)(UIntPtr)addr;

            _MemoryMapAddress = _FPGAMMaddr;
            _PLXMemoryMapAddress = _PLXMMaddr;
            // Copies dwords at offsets 0 to 80 in steps of 4 from function 0 at the found bus and
            // slot into _PciConfigRegs[0..20]. SoftReset later tests entry 0.
            RETURN_CODE_63 testVal;
            for (int i = 0; i < 21; i++)
            {
                _PciConfigRegs[i] = PlxPci_PciRegisterRead(Key.bus, Key.slot, (sbyte)0, (Int16)(i * 4), &testVal);
            }

			// Starting descriptor for DmaOpen. SetDMADesc replaces only its low 4 bits.
			DMADesc = 0x20347;
        }

		/// <summary>
		/// Unmaps each BAR only if its pointer is non-zero, then closes the device. Exceptions from
		/// these steps are swallowed so that the finalizer path cannot throw, and SuppressFinalize
		/// then stops a second run from the finalizer.
		/// </summary>
		public unsafe void Dispose()
        {
            try
            {
                UIntPtr temp = (UIntPtr)(void*)_FPGAMMaddr;
                if (temp != UIntPtr.Zero)
                {
                    this.BarUnmap(ref Device, temp);
                }
                temp = (UIntPtr)(void*)_PLXMMaddr;
                if (temp != UIntPtr.Zero)
                {
                    this.BarUnmap(ref Device, temp);
                }
                Close(ref Device);
            }
            catch { }
			GC.SuppressFinalize(this);

		}

		/// <summary>
		/// Runs Dispose only for an object that was never disposed, since Dispose suppresses
		/// finalization.
		/// </summary>
		~ALPLX_63()
		{
			Dispose();
		}
		#endregion

		#region IPlx Methods
		/// <summary>
		/// Builds the channel properties from zero on every call, so only DMADesc carries over
		/// between opens. Channel is truncated to sbyte.
		/// </summary>
		public RETURN_CODE DmaOpen(int Channel)
		{
			DMA_CHANNEL_PROP_63 DmaDesc;
			DmaDesc.Flags8600 = 0;
			DmaDesc.DescriptorPoolTime = 0;
			DmaDesc.MaxDescriptorFetch = 0;
			DmaDesc.ReadReqDelayClocks = 0;
			DmaDesc.Value1 = DMADesc;

			RETURN_CODE_63 ret;

			ret = PlxPci_DmaChannelOpen(ref Device, (sbyte)Channel, ref DmaDesc);

			return ConvertReturnCode(ret);
		}

		public RETURN_CODE DmaClose(int Channel)
		{
			return ConvertReturnCode(PlxPci_DmaChannelClose(ref Device, (sbyte)Channel));
		}

		public RETURN_CODE DmaStatus(int Channel)
		{
			return ConvertReturnCode(PlxPci_DmaStatus(ref Device, (sbyte)Channel));
		}

		/// <summary>
		/// ConvertCommand can throw exIDMA before the native call runs.
		/// </summary>
		public RETURN_CODE DmaControl(int Channel, eDMA_COMMAND Cmd)
		{
			eDMA_COMMAND_63 cmd = ConvertCommand(Cmd);
			return ConvertReturnCode(PlxPci_DmaControl(ref Device, (sbyte)Channel, cmd));
		}

		/// <summary>
		/// Closes and then reopens channel 0 without checking either result, so a channel left open
		/// earlier does not block this transfer. Size bytes move from local address 0x40 with
		/// direction PLX_DMA_LOC_TO_PCI. The fixed block pins the array until the status has been
		/// read.
		/// </summary>
		unsafe public void DoDMATransferWithSize(byte[] buffer, int Size)
		{
			DmaClose(0);
			DmaOpen(0);
			int tDMASize;

			tDMASize = Size;
			fixed(byte * buffer_fixed = buffer)
			{
				DMA_PARAMS_63 p = new DMA_PARAMS_63();

				p.ByteCount = (uint)tDMASize;
				p.LocalAddr = 0x40;
				// UserVa first gets the pointer cut to 32 bits. In a 64-bit process, where a
				// pointer is 8 bytes, the full address replaces it. Without the second assignment,
				// 0x123456780 would become 0x23456780.
				p.UserVa = (uint)buffer_fixed;
				if(sizeof(byte *) == 8)
				{
					p.UserVa = (ulong)buffer_fixed;
				}

				p.Direction = ePLX_DMA_DIR.PLX_DMA_LOC_TO_PCI;
				UInt64 timeout = 1000; // 1 second timeout

				RETURN_CODE_63 ret=PlxPci_DmaTransferUserBuffer(ref Device, (sbyte)0, &p, timeout);
				// On a failed native call the channel is aborted and closed before throwing, so
				// the next transfer finds channel 0 closed.
				if (ret != RETURN_CODE_63.ApiSuccess)
				{
					DmaControl(0, eDMA_COMMAND.DmaAbort);
					DmaClose(0);
					throw new exIDMA(String.Format("DMA Error {0}", ConvertReturnCode(ret)));
				}

				// A failed transfer throws above. Success then needs the channel status to be
				// ApiDmaDone, read before the channel is closed.
				RETURN_CODE DMAStatus=DmaStatus(0);
				DmaClose(0);
				if (DMAStatus != RETURN_CODE.ApiDmaDone)
				{
					DmaControl(0, eDMA_COMMAND.DmaAbort);
					throw new exIDMA(String.Format("DMA Error/TimeOut {0}", DMAStatus));
				}
			}
		}

		/// <summary>
		/// Follows the same steps as the array overload, but the caller owns the memory. It must
		/// stay in place and hold at least Size bytes until the method returns. The timeout message
		/// here does not include the status.
		/// </summary>
		unsafe public void DoDMATransferWithSize(void *buffer, int Size)
			{
			DmaClose(0);
			DmaOpen(0);
			int tDMASize;

			tDMASize = Size;
			{
				DMA_PARAMS_63 p = new DMA_PARAMS_63();

				p.ByteCount = (uint)tDMASize;
				p.LocalAddr = 0x40;
				p.UserVa = (uint)buffer;
				if(sizeof(byte *) == 8)
				{
					p.UserVa = (ulong)buffer;
				}

				p.Direction = ePLX_DMA_DIR.PLX_DMA_LOC_TO_PCI;
				UInt64 timeout = 1000; // 1 second timeout
				RETURN_CODE_63 ret = PlxPci_DmaTransferUserBuffer(ref Device, (sbyte)0, &p, timeout);
				if (ret != RETURN_CODE_63.ApiSuccess)
				{
					DmaControl(0, eDMA_COMMAND.DmaAbort);
					DmaClose(0);
					throw new exIDMA(String.Format("DMA Error {0}", ConvertReturnCode(ret)));
				}

				RETURN_CODE DMAStatus = DmaStatus(0);
				 DmaClose(0);
				if (DMAStatus != RETURN_CODE.ApiDmaDone)
				{
					DmaControl(0, eDMA_COMMAND.DmaAbort);
					throw new exIDMA("DMA TimeOut");
				}
			}
		}

		/// <summary>
		/// Accepts only a 256-byte buffer, which SerialRead fills 4 bytes per EEPROM offset.
		/// </summary>
		public void SerialEepromRead(byte[] buffer)
		{
			if (buffer.Length != 256)
			{
				throw new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size.");
			}

			SerialRead(buffer, 256);
		}
        /// <summary>
        /// The native reset returns void, so failure is not reported here.
        /// </summary>
        public void Reset()
        {
            PlxPci_DeviceReset(ref Device);
        }
		/// <summary>
		/// Acts only when the upper 16 bits of configuration dword 0, the device ID half under the
		/// PCI layout, equal 0x8311. It writes 3 to configuration offset 0x44, waits 250 ms, writes
		/// 0 and waits again; otherwise it does nothing.
		/// </summary>
		public void SoftReset()
		{
			if((_PciConfigRegs[0] & 0xFFFF0000L) >> 16 == 0x8311)
			{
				PlxPci_PciRegisterWriteFast(ref Device, (Int16)(0x44), 0x3);
				System.Threading.Thread.Sleep(250);
				PlxPci_PciRegisterWriteFast(ref Device, (Int16)(0x44), 0x0);
				System.Threading.Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Keeps all but the low 4 bits of DMADesc and puts the low 4 bits of val there. For
		/// example, 0x20347 and val 0x1A give 0x20340 | 0xA = 0x2034A. The change takes effect at
		/// the next DmaOpen, which each transfer performs.
		/// </summary>
		public void SetDMADesc(int val)
		{
			int DMADescTemp;
			DMADescTemp = (int)(DMADesc & 0xFFFFFFF0);
			DMADescTemp |= (val & 0x0F);
			DMADesc = DMADescTemp;
		}

		/// <summary>
		/// Accepts only a 256-byte buffer, which SerialWrite stores as 64 dwords.
		/// </summary>
		public void SerialEepromWrite(byte[] buffer)
		{
			if (buffer.Length != 256)
			{
				throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size.");
			}

			SerialWrite(buffer, 256);
		}
		#endregion IPlx Methods

		#region helper methods
		/// <summary>
		/// Packs bytes b0 to b3 into b1&lt;&lt;24 | b0&lt;&lt;16 | b3&lt;&lt;8 | b2, so 01 02 03 04
		/// gives 0x02010403; SerialRead applies the inverse. Stops with exPLXEEPROM at the first
		/// failing offset, leaving earlier dwords already written. The offset i runs 0, 4, up to
		/// 252.
		/// </summary>
		private void SerialWrite(byte[] pBuff, int size)
		{
			UInt32 temp;
			for (Int16 i = 0; i < size; i += 4)
			{
				temp = (((UInt32)pBuff[i]) << 16);
				temp += (((UInt32)pBuff[i + 1]) << 24);
				temp += ((UInt32)pBuff[i + 2]);
				temp += (((UInt32)pBuff[i + 3]) << 8);
				if (PlxPci_EepromWriteByOffset(ref Device, i, temp) != RETURN_CODE_63.ApiSuccess)
				{
					throw new exPLXEEPROM("EEPROM write failed.");
				}
			}
		}

		/// <summary>
		/// Tries device numbers 0, 1, 2 and so on until Find fails. Each success moves to the next
		/// number, but only devices whose ApiIndex is not 0x0A are counted. Any exception, such as
		/// the native library failing to load, gives 0.
		/// </summary>
		public static long GetNumberofBoards()
		{
            long nbrOfBoards = 0;
            try
            {
                RETURN_CODE ret = RETURN_CODE.ApiSuccess;
                int i = 0;
                while (ret == RETURN_CODE.ApiSuccess)
                {
                    DEVICE_KEY_63 Key = new DEVICE_KEY_63();
                    Key.IsValidTag = UInt32.MaxValue;
                    Key.bus = Key.slot = Key.function = -1;
                    Key.VendorId = 0x1832;
                    Key.DeviceId = 0xFFFF;
                    Key.SubVendorId = Key.SubDeviceId = 0xFFFF;
                    Key.Revision = Key.ApiIndex = Key.DeviceNumber = -1;
                    ret = Find(ref Key, (sbyte)i);
                    if (ret == RETURN_CODE.ApiSuccess)
                    {
                        i++;
                        if (Key.ApiIndex != (sbyte)0x0A)
                        {
                            nbrOfBoards++;
                        }
                    }
                }
            }
            catch { nbrOfBoards = 0; }
			return nbrOfBoards;
		}

		/// <summary>
		/// Reads each dword into temp through its address and spreads it back in the inverse order
		/// of SerialWrite, so 0x02010403 gives 01 02 03 04. size is used as given; the callers pass
		/// 256.
		/// </summary>
		unsafe private void SerialRead(byte[] pBuff, int size)
		{
			UInt32 temp = 0;
			for (Int16 i = 0; i < size; i += 4)
			{
				PlxPci_EepromReadByOffset(ref Device, i, (UIntPtr)(void *)&temp);
				pBuff[i] = (Byte)((temp & 0x00FF0000) >> 16);
				pBuff[i + 1] = (Byte)((temp & 0xFF000000) >> 24);
				pBuff[i + 2] = (Byte)(temp & 0x000000FF);
				pBuff[i + 3] = (Byte)((temp & 0x0000FF00) >> 8);
			}
		}

		/// <summary>
		/// Clears bit 0 of the byte at offset 0xF9 of the BAR 3 mapping by read, modify and write,
		/// keeping the other 7 bits as read.
		/// </summary>
		public unsafe void BurstOff()
		{
			*(_FPGAMMaddr + 0xF9) = (byte)(*(_FPGAMMaddr + 0xF9) & ~0x01);
		}

		/// <summary>
		/// Sets bit 0 of the same byte at offset 0xF9, keeping the other bits, which undoes
		/// BurstOff.
		/// </summary>
		public unsafe void BurstOn()
		{
			*(_FPGAMMaddr + 0xF9) = (byte)(*(_FPGAMMaddr + 0xF9) | 0x01);
		}

		#endregion
	}
}
