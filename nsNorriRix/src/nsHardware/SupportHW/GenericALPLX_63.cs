using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Generic class for handling PLX chips.
    /// Used by higher level classes ALPLX_35, ALPLX_43 and ALPLX_52
    /// Can be used to contact any PLX bridge.
    /// </summary>
	public class GenericALPLX_63 : IGenericALPLX, IDisposable
	{
		#region Definitions
        /// <summary>
        /// Values are sequential from 512 and are matched against the integers the native library
        /// returns. Inserting, removing or reordering a member shifts every code after it.
        /// </summary>
        enum RETURN_CODE_63
		{
			ApiSuccess									= 512,
			ApiFailed,
			ApiNullParam,
			ApiUnsupportedFunction,
			ApiNoActiveDriver,
			ApiConfigAccessFailed,
			ApiInvalidDeviceInfo,
			ApiInvalidDriverVersion,
			ApiInvalidOffset,
			ApiInvalidData,
			ApiInvalidSize,
			ApiInvalidAddress,
			ApiInvalidAccessType,
			ApiInvalidIndex,
			ApiInvalidPowerState,
			ApiInvalidIopSpace,
			ApiInvalidHandle,
			ApiInvalidPciSpace,
			ApiInvalidBusIndex,
			ApiInsufficientResources,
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
			ApiLastError							// Insure last error enum always at end
		};

		enum ePlxApiMethod
		{
			PLX_API_METHOD_DRIVER = 0,          // Access device through device driver
            PLX_API_METHOD_I2C_AARDVARK = 1,    // Acceess device through USB-I2C Aardvark adapter
		}

		/// <summary>
		/// Two pairs of names share values: USER_TO_PCI equals PCI_TO_LOC (0), and PCI_TO_USER
		/// equals LOC_TO_PCI (1). Switching on this type cannot tell the members of a pair apart.
		/// </summary>
		enum ePLX_DMA_DIR 
			{
				PLX_DMA_PCI_TO_LOC = 0,         // DMA From PCI bus to Local bus
				PLX_DMA_LOC_TO_PCI = 1,			// DMA From Local bus to PCI bus
				PLX_DMA_USER_TO_PCI = 0,		// DMA From User space to PCI bus
				PLX_DMA_PCI_TO_USER = 1,		// DMA From PCI bus to User space
			};


		/// <summary>
		/// Mirrors the driver's device object and is passed by reference to native calls, so field
		/// order, types and SizeConst lengths must stay as they are. CommonBuffer is marshaled even
		/// though it is private; dropping it would shift Reserved.
		/// </summary>
		struct DEVICE_OBJECT_63
		{
			public UInt32					IsValidTag;

			// Identifies this object as a valid Device object (see DEVICE_OBJECT_VALID)
			public DEVICE_KEY_63			Key;

			// Specifies identifying information to locate the PCI device
			// I/O Driver device access fields and properties
			public IntPtr					hDevice;

			// Handle for device created with xx_DeviceFind
			// Required for most xx_ functions
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public PLX_PCI_BAR_PROP_63[] PciBar;
			// PCI Bar properties for device object


			// User-mode virtual mapped device addresses
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public UInt64[] PciBarVa;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
			public sbyte[] BarMapRef;


			PHYSICAL_MEM_63			CommonBuffer;
			// Holds the virtual, physical, and cpu physical address of the common buffer

			// For DMA - 'Next' descriptor contents
			// Windows - 'CpuPhysical' field is set to NULL

			// Internal fields
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public UInt32[] Reserved; // DEV_OBJ_RESERVED          
		};
         
		/// <summary>
		/// Translates this library's codes into the shared RETURN_CODE. DMA scatter-gather page
		/// errors collapse to ApiFailed, and any value outside the enum also becomes ApiFailed, so
		/// callers never see an unmapped number.
		/// </summary>
		private static RETURN_CODE ConvertReturnCode(RETURN_CODE_63 ret)
		{
			RETURN_CODE r = (RETURN_CODE)ret;

			switch(ret)
            {
                case RETURN_CODE_63.ApiConfigAccessFailed: r =  RETURN_CODE.ApiConfigAccessFailed; break;
                case RETURN_CODE_63.ApiDmaChannelInvalid: r =  RETURN_CODE.ApiDmaChannelInvalid; break;
                case RETURN_CODE_63.ApiDmaChannelUnavailable: r =  RETURN_CODE.ApiDmaChannelUnavailable; break;
                case RETURN_CODE_63.ApiDmaCommandInvalid: r =  RETURN_CODE.ApiDmaChannelInvalid; break;
                case RETURN_CODE_63.ApiDmaDone: r =  RETURN_CODE.ApiDmaDone; break;
                case RETURN_CODE_63.ApiDmaInProgress: r =  RETURN_CODE.ApiDmaInProgress; break;
                case RETURN_CODE_63.ApiDmaInvalidChannelPriority: r =  RETURN_CODE.ApiDmaInvalidChannelPriority; break;
                case RETURN_CODE_63.ApiDmaPaused: r=  RETURN_CODE.ApiDmaPaused; break;
                case RETURN_CODE_63.ApiDmaSglPagesGetError: r =  RETURN_CODE.ApiFailed; break;
                case RETURN_CODE_63.ApiDmaSglPagesLockError: r = RETURN_CODE.ApiFailed; break;
                case RETURN_CODE_63.ApiFailed: r = RETURN_CODE.ApiFailed; break;
                case RETURN_CODE_63.ApiHSNotSupported: r=  RETURN_CODE.ApiHSNotSupported; break;
                case RETURN_CODE_63.ApiInsufficientResources: r= RETURN_CODE.ApiInsufficientResources; break;
                case RETURN_CODE_63.ApiInvalidAccessType: r= RETURN_CODE.ApiInvalidAccessType; break;
                case RETURN_CODE_63.ApiInvalidAddress: r = RETURN_CODE.ApiInvalidAddress; break;
                case RETURN_CODE_63.ApiInvalidBusIndex: r=  RETURN_CODE.ApiInvalidBusIndex; break;
                case RETURN_CODE_63.ApiInvalidData: r= RETURN_CODE.ApiInvalidData; break;
                case RETURN_CODE_63.ApiInvalidDeviceInfo: r = RETURN_CODE.ApiInvalidDeviceInfo; break;
                case RETURN_CODE_63.ApiInvalidDriverVersion: r = RETURN_CODE.ApiInvalidDriverVersion; break;
                case RETURN_CODE_63.ApiInvalidHandle: r = RETURN_CODE.ApiInvalidHandle; break;
                case RETURN_CODE_63.ApiInvalidIndex: r =  RETURN_CODE.ApiInvalidIndex; break;
                case RETURN_CODE_63.ApiInvalidIopSpace: r=  RETURN_CODE.ApiInvalidIopSpace; break;
                case RETURN_CODE_63.ApiInvalidOffset: r=  RETURN_CODE.ApiInvalidOffset; break;
                case RETURN_CODE_63.ApiInvalidPciSpace: r= RETURN_CODE.ApiInvalidPciSpace; break;
                case RETURN_CODE_63.ApiInvalidPowerState: r= RETURN_CODE.ApiInvalidPowerState; break;
                case RETURN_CODE_63.ApiInvalidSize: r= RETURN_CODE.ApiInvalidSize; break;
                case RETURN_CODE_63.ApiLastError: r = RETURN_CODE.ApiLastError; break;
                case RETURN_CODE_63.ApiMuFifoEmpty: r = RETURN_CODE.ApiMuFifoEmpty; break;
                case RETURN_CODE_63.ApiMuFifoFull: r =  RETURN_CODE.ApiMuFifoFull; break;
                case RETURN_CODE_63.ApiNoActiveDriver: r= RETURN_CODE.ApiNoActiveDriver ; break;
                case RETURN_CODE_63.ApiNullParam: r= RETURN_CODE.ApiNullParam; break;
                case RETURN_CODE_63.ApiPowerDown: r= RETURN_CODE.ApiPowerDown; break;
                case RETURN_CODE_63.ApiSuccess: r = RETURN_CODE.ApiSuccess; break;
                case RETURN_CODE_63.ApiUnsupportedFunction: r= RETURN_CODE.ApiUnsupportedFunction; break;
                case RETURN_CODE_63.ApiVPDNotSupported: r= RETURN_CODE.ApiVPDNotSupported; break;
                case RETURN_CODE_63.ApiWaitCanceled: r= RETURN_CODE.ApiWaitCanceled; break;
                case RETURN_CODE_63.ApiWaitTimeout: r = RETURN_CODE.ApiWaitTimeout; break;
                default: r= RETURN_CODE.ApiFailed; break;
            }
			return r;
		}
					
		/// <summary>
		/// The ordinal values (0 to 3) are passed straight to PlxPci_DmaControl, so member order is
		/// part of the native contract.
		/// </summary>
		public enum eDMA_COMMAND_63
		{
			DmaPause,
			DmaPauseImmediate,
			DmaResume,
			DmaAbort,
		};
		/// <summary>
		/// Sequential layout must match the native key. DeviceFind also writes the matched device's
		/// identity back into it, which Open then consumes.
		/// </summary>
		struct DEVICE_KEY_63
		{
			public UInt32					IsValidTag;
			public sbyte					bus,
									slot,
									function;
			public UInt16					VendorId,
									DeviceId;

			public UInt16					SubVendorId,
									SubDeviceId;

			public sbyte					Revision;
			public UInt16					PlxChip;
			public sbyte					PlxRevision;
			public sbyte					ApiIndex;

			public sbyte					DeviceNumber;
			public sbyte					ApiMode;
			public sbyte					PlxPort;
			public sbyte					NTPortType;
			public sbyte					NTPortNum;
			public UInt32					ApiInternal0;
			public UInt32					ApiInternal1;
		};
		/// <summary>
		/// Native layout; keep field order and widths unchanged.
		/// </summary>
		struct DMA_CHANNEL_PROP_63
		{
			public Int32					Flags8600;                // Flags and Settings for DMA Channel control/status register
			public byte					DescriptorPoolTime;       // Time to spend in each descriptor pool
			public byte					MaxDescriptorFetch;       // Maximum descriptors to fetch per channel

			public UInt16					ReadReqDelayClocks;       // Clocks to wait in between outgoing read requests

			public Int32					Value1;                   // Use is channel dependent
		};
		struct DMA_PARAMS_63
		{
			public UInt64					UserVa;                   // Used to define a user-mode buffer virtual address
			public UInt64					AddrSource;               // Source address for DMA transfer in blocked or contiguous mode
			public UInt64					AddrDest;                 // Destination address for DMA transfer in blocked or contiguous mode

			public UInt64					PciAddr;			      // PCI side DMA bus address
			public UInt32					LocalAddr;			      // From PCI device's point of view
			public UInt32					ByteCount;                // Number of bytes to transfer

			public ePLX_DMA_DIR			Direction;                // Direction of DMA Transfer
			public UInt32					Flags;                    // Flags (include ScatterGather, NoPdlSetup, EnableEOT)
		};

		/// <summary>
		/// Native layout; it sits inline inside DEVICE_OBJECT_63, so its size affects every field
		/// after it.
		/// </summary>
		struct PHYSICAL_MEM_63
		{
			public UInt64					UserAddr;
			public UInt64					PhysicalAddr;
			public UInt64					CpuPhysical;
			public UInt32					Size;
		};
		struct PLX_PCI_BAR_PROP_63
		{
			public UInt32					BarValue;
			public UInt64					Physical;
			public UInt64					Size;
			public sbyte					BITS;
		};
		#endregion

		#region DLL imports
		/// <summary>
		/// All imports use Cdecl and pass structs by ref. The native side therefore updates the
		/// caller's copy, which for Device is the field itself.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DeviceFind(
			ref DEVICE_KEY_63      pDevice,
			SByte   DeviceNumber
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DeviceOpen(
			ref DEVICE_KEY_63        pDevice,
			out DEVICE_OBJECT_63     pHandle
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DeviceClose(
			ref DEVICE_OBJECT_63     pDevice
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern void PlxPci_DeviceReset(
			ref DEVICE_OBJECT_63     pDevice
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_PciBarMap(
			ref DEVICE_OBJECT_63         pDevice,
			SByte   BarIndex,
			ref UIntPtr     pVa
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_PciBarUnmap(
			ref DEVICE_OBJECT_63         pDevice,
			ref UIntPtr     pVa
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaStatus(
			ref DEVICE_OBJECT_63         pDevice,
			SByte				Channel
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaChannelClose(
			ref DEVICE_OBJECT_63         pDevice,
			SByte				Channel
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaChannelOpen(
			ref DEVICE_OBJECT_63            pDevice,
			SByte					Channel,
			ref DMA_CHANNEL_PROP_63         pDesc
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_DmaControl(
			ref DEVICE_OBJECT_63         pDevice,
			SByte				Channel,
			eDMA_COMMAND_63		        cmd
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe RETURN_CODE_63 PlxPci_DmaTransferUserBuffer(
			ref DEVICE_OBJECT_63         pDevice,
			SByte				Channel,
			DMA_PARAMS_63*           pTrans,
			ulong			     timeout
		);
		/// <summary>
		/// Returns the presence flag directly and reports status through the ret pointer.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe int PlxPci_EepromPresent(
			ref DEVICE_OBJECT_63     pDevice,
			RETURN_CODE_63*          ret
		);
		/// <summary>
		/// pBuff is the address of a 32-bit location that receives one EEPROM word.
		/// </summary>
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_EepromReadByOffset(
			ref DEVICE_OBJECT_63         pDevice,
			Int16               offset,
			UIntPtr     pBuff
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe int PlxPci_PciRegisterRead(
			SByte               bus,
			SByte               slot,
			SByte               function,
			Int16               offset,
			RETURN_CODE_63*          pRet
		);
		/// <summary>
		/// Unlike the read call, the word to write is passed by value.
		/// </summary>
		[DllImport("PlxApi631.Dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_EepromWriteByOffset(
			ref DEVICE_OBJECT_63         pDevice,
			Int16               offset,
			UInt32              pBuff
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern RETURN_CODE_63 PlxPci_PciRegisterWriteFast(
			ref DEVICE_OBJECT_63         pDevice,
			Int16               offset,
			Int32               value
		);
		[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
		private static extern unsafe Int32 PlxPci_PciRegisterReadFast(
			ref DEVICE_OBJECT_63         pDevice,
			Int16               offset,
			RETURN_CODE_63*          pRet
		);
		#endregion
        #region Local Definitions for official types
        /// <summary>
        /// Only Pause, Resume and Abort are translated. DmaPauseImmediate is never produced here,
        /// and any other command throws exIDMA.
        /// </summary>
        private eDMA_COMMAND_63 ConvertCommand(eDMA_COMMAND cmd)
        {
            eDMA_COMMAND_63 retval;
            switch (cmd)
            {
                case eDMA_COMMAND.DmaPause:
                    {
                        retval = eDMA_COMMAND_63.DmaPause;
                        break;
                    }
                case eDMA_COMMAND.DmaResume:
                    {
                        retval = eDMA_COMMAND_63.DmaResume;
                        break;
                    }
                case eDMA_COMMAND.DmaAbort:
                    {
                        retval = eDMA_COMMAND_63.DmaAbort;
                        break;
                    }
                default:
                    throw (new exIDMA("Invalid DMA command!"));
            }
            return retval;
        }
        #endregion

        /// <summary>
        /// Filled by Open in the constructor. Every later native call passes it by ref, so
        /// driver-side changes persist in this field.
        /// </summary>
        private DEVICE_OBJECT_63 Device;

		#region private methods

		private static RETURN_CODE Find(ref DEVICE_KEY_63 pDevice,SByte DeviceNumber)
		{
			return ConvertReturnCode(PlxPci_DeviceFind(ref pDevice,DeviceNumber));
		}
		
		private RETURN_CODE Open(ref DEVICE_KEY_63 pDevice,out DEVICE_OBJECT_63 pHandle)
		{
			
			RETURN_CODE ret = ConvertReturnCode(PlxPci_DeviceOpen(ref pDevice,out pHandle));
			return ret; 
		}

		private RETURN_CODE Close(ref DEVICE_OBJECT_63 pDevice)
		{
			return ConvertReturnCode(PlxPci_DeviceClose(ref pDevice));
		}

		private RETURN_CODE BarMap(ref DEVICE_OBJECT_63 pDevice,SByte BarIndex,ref UIntPtr pVa)
		{
			RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarMap(ref pDevice,BarIndex,ref pVa));
			return ret;
		}

		/// <summary>
		/// An invalid address throws exHardware; every other status is returned to the caller.
		/// </summary>
		private RETURN_CODE BarUnmap(ref DEVICE_OBJECT_63 pDevice,UIntPtr pVa)
		{
			RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarUnmap(ref pDevice,ref pVa));
			if(ret == RETURN_CODE.ApiInvalidAddress)
			{
				throw new exHardware("Invalid Address in BarUnMap");
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// Creates instance of GenericALPLX particular class wraps the Device Driver I/O API and Serial EEPROM Services for 
		/// generic PLX interfaces.  It is not required for DALLAREX specific library functions.
		/// The primary use is for updating VPD for 9054 (35 type) based boards.
		/// <para>
		/// By default, constructor opens the 1st located board</para>
		/// </summary>
		public GenericALPLX_63()
			: this(0)// call delegate constructor with default value
		{}
		
		/// <summary>
		/// Creates instance of GenericALPLX particular class wraps the Device Driver I/O API and Serial EEPROM Services for 
		/// generic PLX interfaces.  It is not required for DALLAREX specific library functions.
		/// The primary use is for updating VPD for 9054 (35 type) based boards.
		/// </summary>
		/// <param name="BoardNumber">[in] zero based index of board to open.</param>
		public GenericALPLX_63(long BoardNumber)
		{
			// Sized to their SizeConst lengths so Device can be marshaled by ref even before Open
			// fills it. The finalizer still runs, and calls Close, when the constructor throws.
			Device.PciBar = new PLX_PCI_BAR_PROP_63[6];
			Device.PciBarVa = new UInt64[6];
			Device.BarMapRef = new SByte[6];
			Device.Reserved = new UInt32[8];

			// All-ones fields leave bus, slot, function and IDs unconstrained, so the n-th PLX
			// device of any kind is matched.
			DEVICE_KEY_63 key = new DEVICE_KEY_63();
			key.IsValidTag = 0xFFFFFFFF;
            key.bus = -1;
            key.slot = -1;
            key.function = -1;
			key.VendorId = 0xFFFF;
			key.DeviceId = 0xFFFF;
			key.SubVendorId = 0xFFFF;
			key.SubDeviceId = 0xFFFF;
			key.Revision = -1;
			key.ApiIndex = -1;
			key.DeviceNumber = -1;

			// BoardNumber is narrowed to SByte. For example, 128 becomes -128 and 256 becomes 0.
			RETURN_CODE ret = Find(ref key,(SByte)BoardNumber);
			if(ret != RETURN_CODE.ApiSuccess)
			{
				throw(new exPLXNotFound());
			}
			if(key.ApiIndex == 10)
			{
				throw(new exPLXNotFound());
			}

			// Open replaces Device wholesale, including the arrays allocated above.
			ret = Open(ref key,out Device);
			if(ret != RETURN_CODE.ApiSuccess)
			{
				throw (new exPLXOpenFailed());
			}

			if(ret != RETURN_CODE.ApiSuccess)
			{
				throw(new exPLXResetFailed());
			}
		}

		/// <summary>
		/// Standard destructor
		/// </summary>
		public void Dispose()
		{
			// Any exception from Close is swallowed and its return code is dropped, so Dispose
			// never throws. Close runs again on every Dispose call.
			try
			{
				Close(ref Device);
			}
			catch{;}  //System exception occurs for unspecified reasons
			System.GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Standard destructor
		/// </summary>
		~GenericALPLX_63()
		{
			Dispose();
		}

		/// <summary>
		/// Indicates how many PLX based boards are available in the system.
		/// Used for indexing multiple boards (of any type).
		/// May be called before Constructor.
		/// </summary>
		/// <returns>Number of boards</returns>
		public static long GetNumberofBoards()
		{
			// Counts matches until the first failed Find. Index advances for every match, but a
			// device whose ApiIndex is 9 is not counted. Example: matches at 0, 1 and 2 with only
			// index 1 having ApiIndex 9 gives 2. Any exception, such as the DLL failing to load,
			// yields 0, which ALDriver treats as "try the next library".
			long	retval = 0;
			try
			{
				RETURN_CODE ret = RETURN_CODE.ApiSuccess;
				int index = 0;
				while(ret == RETURN_CODE.ApiSuccess)
				{
					// A fresh key each pass, because Find writes the matched device's values into
					// it. Reusing it would constrain the next search to the previous device.
					DEVICE_KEY_63 key = new DEVICE_KEY_63();
					key.IsValidTag = 0xFFFFFFFF;
					key.bus = -1;
					key.slot = -1;
					key.function = -1;
					key.VendorId = 0xFFFF;
					key.DeviceId = 0xFFFF;
					key.SubVendorId = 0xFFFF;
					key.SubDeviceId = 0xFFFF;
					key.Revision = -1;
					key.ApiIndex = -1;
					key.DeviceNumber = -1;
					ret = Find(ref key,(sbyte)index);
					if(ret == RETURN_CODE.ApiSuccess)
					{
						index++;
						if (key.ApiIndex != 9)
						{
							retval++;
						}
					}
				}
			}
			catch
			{
				retval = 0;
			}
			return retval;
		}

		/// <summary>
		/// Reads one 32-bit word per 4 bytes, so size must be a multiple of 4 and no larger than
		/// pBuff. The two 16-bit halves are swapped into the buffer. Example: word 0xAABBCCDD fills
		/// bytes BB AA DD CC.
		/// </summary>
		unsafe void SerialRead(byte[] pBuff, int size)
		{
			uint Buff = 0;

			for ( Int16 i = 0; i < size; i+=4 )
			{
				// Buff is a stack local, so its address is stable for the call without fixed.
				if(PlxPci_EepromReadByOffset(ref Device,i,new UIntPtr(&Buff)) != RETURN_CODE_63.ApiSuccess)
				{
					throw (new exPLXEEPROM("EEPROM read failed."));
				}
				pBuff[i]	= (byte)((Buff & 0x00FF0000) >> 16);
				pBuff[i+1]	= (byte)((Buff & 0xFF000000) >> 24);
				pBuff[i+2]	= (byte)( Buff & 0x000000FF);
				pBuff[i+3]	= (byte)((Buff & 0x0000FF00) >> 8);
			}
		}


		/// <summary>
		/// Exact inverse of SerialRead's byte order. Example: bytes BB AA DD CC are written as word
		/// 0xAABBCCDD, so a read-modify-write round trip preserves the buffer.
		/// </summary>
		unsafe void SerialWrite(byte[] pBuff, int size)
		{
			uint Buff;

			for ( Int16 i = 0; i < size; i+=4 )
			{
				Buff = (uint)pBuff[i] << 16;
				Buff += (uint)pBuff[i+1] << 24;
				Buff += (uint)pBuff[i+2];
				Buff += (uint)pBuff[i+3] << 8;
				if(PlxPci_EepromWriteByOffset(ref Device,i,Buff) != RETURN_CODE_63.ApiSuccess)
				{
					throw (new exPLXEEPROM("EEPROM write failed."));
				}
			}
		}

		/// <summary>
		/// Reads 256 byte EEPROM space
		/// </summary>
		/// <param name="buffer">[out] Data read in buffer</param>
		public void SerialEepromRead(byte[] buffer)
		{
			// Exactly 256 bytes are required; nothing is read for any other length.
			if(buffer.Length != 256)
			{
				throw (new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size."));
			}
			SerialRead(buffer,256);     // 256 is max size for EEPROM right now
		}

		/// <summary>
		/// Writes 256 byte EEPROM space
		/// </summary>
		/// <param name="buffer">[in] Data to be written</param>
		public void SerialEepromWrite(byte[] buffer)
		{
			// Exactly 256 bytes are required; nothing is written for any other length.
			if(buffer.Length != 256)
			{
				throw (new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size."));
			}
			SerialWrite(buffer,256);
		}

		/// <summary>
		/// Would force PCI configuration when used
		/// </summary>
		public void Reset()
		{
			// The native call returns no status, so failure is not reported.
			PlxPci_DeviceReset(ref Device);
		}

        /// <summary>
        /// Reloads the PLX chip configuration registers from the Serial EEPROM
        /// So any changes made to the EEPROM contents will take place.
        /// </summary>
        public unsafe void ReloadConfigRegisters()
        {
            UIntPtr Va = new UIntPtr(0);

            // Maps BAR 0 so the register byte can be written directly. On failure this throws
            // before anything needs unmapping.
            RETURN_CODE ret = BarMap(ref Device, 0, ref Va);
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw (new exPLXBarMapFailed());
            }

            byte* barptr = (byte*)Va.ToPointer();
            // Bit 0x20 of byte 0x6F is pulsed: written set, then the original byte is written
            // back, leaving the other bits and the bit's prior state intact. If b already has 0x20
            // set, both writes carry it set. The two writes must stay in this order.
            byte b = barptr[0x6F];
            barptr[0x6F] = (byte)(b | 0x20);
            barptr[0x6F] = (byte)b;

            // BarUnmap needs the same address BarMap returned; barptr still holds it. An invalid
            // address makes BarUnmap throw exHardware.
            Va = new UIntPtr(barptr);
            BarUnmap(ref Device, Va);
        }
        
	}
}
