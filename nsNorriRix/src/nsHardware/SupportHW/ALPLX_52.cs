using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.Serialization.Formatters.Soap;

namespace nsNorriRix.nsHardware.SupportHW
{
    /// <summary>
    /// Wraps one board opened through the vendor library. The constructor opens it and maps two
    /// BARs, Dispose unmaps them and closes the handle. Every call here passes the Device structure
    /// by ref, so it must stay the one filled by Open.
    /// </summary>
    public class ALPLX_52 : ALPLX_Base, IPlx, ISizedRegister, IDisposable
    {
        /*                                                * PLXAPI library related*
         *     
         * several methods are passed pointers. Since this allows us to take
         * advantage of stack allocation for C# and does not expose memory
         * dynamically there is no case to reengineer it to be otherwise.
         *                                                                                                          */

		#region PLX_API stuff 

        #region types, enumerations	
        // Device object structure
        //----------------------------------------------------------------
        //! @internal Device object structure.  API internal use ONLY.
        //----------------------------------------------------------------
        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_OBJECT_52   // Device object structure
        {
            /// <summary>
            /// This structure is marshalled to native code by layout. Field order, types and the
            /// ByValArray sizes must not change, or every field after the change is read at the
            /// wrong offset.
            /// </summary>
            public UInt32 IsValidTag;                   // Sets to "LNXP" if structure is valid
            public ePlxApiMethod ApiMethod;             // Indicates method used to access PLX chip
            public DEVICE_KEY_52 Key;                   // A structure containing the device's key info
            public IntPtr hDevice;                      // Linux - Handle from driver for the device
                                                        // Windows - Handle from PlxAPILibUsbDll for the device
                                                        // Aardvark - Aardvark device handle
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=6)]
            public PLX_PCI_BAR_PROP_52[]  PciBar;       // Array containing PCI BARs of device
            /// <summary>
            /// Each fixed-size array must hold exactly SizeConst elements before the structure is
            /// marshalled. That is why the constructor allocates all four arrays up front.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=6)]
            public UInt64[] PciBarVa;                   // Array containing PCI BAR virtual addresses of device
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=6)]
            public sbyte[] BarMapRef;                  // U8 array containing the BAR mapping reference counts
            public UInt32 PlxChipType;                  // Contains the chip model
            public sbyte PlxRevision;                   // Contains the revision of the chip
            private PHYSICAL_MEM_52 CommonBuffer;			// Buffer shared between application and driver
            [MarshalAs(UnmanagedType.ByValArray,SizeConst=8)]
            public UInt32[] Reserved;                   // Reserved for future use
    };

        /// <summary>
        /// The find routine uses a field set to -1 as a wildcard and fills the fields in on
        /// success. After a successful Find, ApiIndex and DeviceNumber hold values returned by the
        /// library.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_KEY_52						// Device key for find
        {
            public UInt32 IsValidTag;					// Sets to "PlxK" if structure is valid
            // Fields used for device searching
            public SByte bus;                          // PCI bus number
            public SByte slot;                         // PCI slot number
            public SByte function;                     // PCI function number
            /// <summary>
            /// VendorId and DeviceId are signed 16-bit fields. A value above 0x7FFF must be cast,
            /// and -1 reads back as 0xFFFF on the native side.
            /// </summary>
            public Int16 VendorId;                     // PCI Vendor ID
            public Int16 DeviceId;                     // PCI Device ID
            // The following fields are also used for device searching
            // but are not always used for HW identification.
            public Int16 SubVendorId;                  // PCI SubVendor ID
            public Int16 SubDeviceId;                  // PCI SubDevice ID
            public SByte Revision;                    // PCI Revision
            public SByte ApiIndex;                    // API instance index
            public SByte DeviceNumber;                // PCI device number

    };
        [StructLayout(LayoutKind.Sequential)]
        private struct PLX_PCI_BAR_PROP_52	// Structure to hold property info for a device's mapped PCI BAR space
        {
            public UInt32 BarValue;							// Value stored in the BAR register
            public UInt64 Physical;                         // PCI bus address of the BAR
            public UInt64 Size;						// Size of the mapped space
            public SByte BITS;						// Number of bits decoded by the PCI BAR specified
    }

        [StructLayout(LayoutKind.Sequential)]
        private struct PHYSICAL_MEM_52		// Structure to hold physical buffer properties
        {
            public UInt64 UserAddr;				// Buffer virtual address
            public UInt64 PhysicalAddr;			// Buffer physical (bus) address
            public UInt64 CpuPhysical;			// Buffer physical CPU address (used for physical mappings)
            public UInt32 Size;					// Buffer size of reserved physical contigous memory
        }

        /// <summary>
        /// FILLFORUNION is placed between the address words and LocalAddr so the layout matches the
        /// native union. The transfer code copies the high address word into it too.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DMA_PARAMS_52       // DMA transfer parameters
        {
            public UInt32 PciAddrLow;         // PCI address, low 32 bits
            public UInt32 PciAddrHigh;        // PCI address, high 32 bits
            /// <summary>
            /// Removing this field would shift LocalAddr, ByteCount and Flags by four bytes for the
            /// native call.
            /// </summary>
            public UInt32 FILLFORUNION;
            public UInt32 LocalAddr;          // Local address (32-bit) for DMA
            public UInt32 ByteCount;          // Number of bytes to transfer
            public UInt32 Flags;              // Organize flags for this transfer
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct DMA_CHANNEL_PROP_52
        {
            public Int32 Value1;
        }

        /// <summary>
        /// These numeric values are the library's own return codes. They must match exactly,
        /// because the DllImport returns them raw and ConvertReturnCode switches on them.
        /// </summary>
        private enum RETURN_CODE_52
        {
            ApiSuccess                    = 0x200, // Success
            ApiFailed                     = 0x201, // General failure
            ApiNullParam                  = 0x202, // A required pointer is NULL
            ApiUnsupportedFunction        = 0x203, // Attempted to use unsupported function
            ApiNoActiveDriver             = 0x204, // No device driver is present
            ApiConfigAccessFailed         = 0x205, // Unable to read or write PCI config register
            ApiInvalidDeviceInfo          = 0x206, // Function failed because device is setup properly
            ApiInvalidDriverVersion       = 0x207, // Driver version is not compatible with API
            ApiInvalidOffset              = 0x208, // Offset was greater than 0xFFFF
            ApiInvalidData                = 0x209, // Passed data is improper for the operation
            ApiInvalidSize                = 0x20A, // Passed size is improper for the operation
            ApiInvalidAddress             = 0x20B, // Address type or location is improper
            ApiInvalidAccessType          = 0x20C, // Unable to access as specified by access type
            ApiInvalidIndex               = 0x20D, // Specified index is undefined
            ApiInvalidPowerState          = 0x20E, // Requested power state is unreachable from current state
            ApiInvalidIopSpace            = 0x20F, // IOP space is disabled
            ApiInvalidHandle              = 0x210, // Specified handle does not exist
            ApiInvalidPciSpace            = 0x211, // Attempt to access non-existant PCI register
            ApiInvalidBusIndex            = 0x212, // Specified bus does not exist
            ApiInsufficientResources      = 0x213, // Insufficient resources to perform requested operation
            ApiWaitTimeout                = 0x214, // Wait operation timed out
            ApiWaitCanceled               = 0x215, // Wait operation was canceled
            ApiDmaChannelUnavailable      = 0x216, // DMA channel is not available for use
            ApiDmaChannelInvalid          = 0x217, // Specified DMA channel is invalid
            ApiDmaDone                    = 0x218, // DMA transfer is complete
            ApiDmaPaused                  = 0x219, // DMA transfer is paused
            ApiDmaInProgress              = 0x21A, // DMA transfer in progress, unable to process request at this time
            ApiDmaCommandInvalid          = 0x21B, // DMA command is not supported
            ApiDmaInvalidChannelPriority  = 0x21C, // DMA channel priority is not correct, chip configuration error
            ApiDmaSglPagesGetError        = 0x21D, // DMA Error getting buffers from SGL pages
            ApiDmaSglPagesLockError       = 0x21E, // DMA Error locking SGL pages
            ApiMuFifoEmpty                = 0x21F, // Returned by PlxMessagingAPI when an empty outbound FIFO is polled
            ApiMuFifoFull                 = 0x220, // Returned by PlxMessagingAPI when an full inbound FIFO is polled
            ApiPowerDown                  = 0x221, // Returned when device is powered down and PLX chip is inaccessible
            ApiHSNotSupported             = 0x222, // Returned by Plx950 API when set DMA descriptor is not supported on current chip
            ApiVPDNotSupported            = 0x223, // Returned when VPD is not supported by device (not a failure code)
            ApiLastError                  = 0x224  // Placeholder for last API error code, unused entry
        };

        private enum ePlxApiMethod
        {
            PLX_API_METHOD_DRIVER,
            PLX_API_METHOD_I2C_AARDVARK,
        };
        public enum eDMA_COMMAND_52		// Used to pause/resume a DMA channel in Block Chain mode
        {
            DmaPause = 0,				// Pauses DMA transfers on specified channel
            DmaResume,					// Resumes DMA transfers in a paused channel
            DmaAbort					// Aborts DMA transfers in progress
        };



        #endregion
		#region API function definitions
        // Wrapper function to find a device based on its ID (bus/slot)
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DeviceFind(ref DEVICE_KEY_52 pDevice, SByte DeviceNumber);

        // Wrapper function to open and configure a specified device
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DeviceOpen(ref DEVICE_KEY_52 pDevice, out DEVICE_OBJECT_52 pHandle);

        // Wrapper function to close a device
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DeviceClose(ref DEVICE_OBJECT_52 pDevice);

        // Function to reset PLX chip
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PlxPci_DeviceReset(ref DEVICE_OBJECT_52 pDevice);
		
        // Function to map memory and I/O mapped regions in user space
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_PciBarMap(ref DEVICE_OBJECT_52 pDevice, SByte BarIndex, ref UIntPtr pAddress);
		
        // Function to unmap a previously mapped region
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_PciBarUnmap(ref DEVICE_OBJECT_52 pDevice, ref UIntPtr pVa);

		
        // Function to obtain the status; whether or not done
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DmaStatus(ref DEVICE_OBJECT_52 pDevice, SByte Channel);

        /// <summary>
        /// Channel opens and closes are bracketed by the transfer methods below. Each transfer
        /// closes the channel before opening it and closes it again after reading the status.
        /// </summary>
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DmaChannelClose(ref DEVICE_OBJECT_52 pDevice, SByte Channel);

        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DmaChannelOpen(ref DEVICE_OBJECT_52 pDevice, SByte Channel, ref DMA_CHANNEL_PROP_52 pDesc);

        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_DmaControl(ref DEVICE_OBJECT_52 pDevice, SByte Channel, eDMA_COMMAND_52 cmd);

        /// <summary>
        /// The timeout is passed as a 64-bit value. The parameter block is passed by raw pointer,
        /// so the caller must keep it alive and fixed until the call returns.
        /// </summary>
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern RETURN_CODE_52 PlxPci_DmaTransferUserBuffer(ref DEVICE_OBJECT_52 pDevice, SByte Channel, DMA_PARAMS_52* pTrans, UInt64 timeout);

        // Check if the device has an EEPROM present
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern Int32 PlxPci_EepromPresent(ref DEVICE_OBJECT_52 pDevice, RETURN_CODE_52* retcode);

        // Function to perform random read in the EEPROM
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_EepromReadByOffset(ref DEVICE_OBJECT_52 pDevice, Int16 offset, UIntPtr pBuff);
		
        // Function to read pcie configuration register at the specified offset
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern Int32 PlxPci_PciRegisterRead(SByte bus, SByte slot, SByte funtion, Int16 offset, RETURN_CODE_52* pRet);

        /// <summary>
        /// The DLL name is spelled with a different case here. Windows resolves DLL names without
        /// regard to case, so this loads the same library.
        /// </summary>
        [DllImport("PlxApi521.Dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_EepromWriteByOffset(ref DEVICE_OBJECT_52 pDevice, Int16 offset, UInt32 pBuff);

        // Function to write the pcie configuration register at a specified offset
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern RETURN_CODE_52 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_52 pDevice, Int16 offset, Int32 value);
		
        // Function to read the pcie configuration register at a specified offset
        [DllImport("PlxApi521.dll", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern Int32 PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_52 pDevice, Int16 offset, RETURN_CODE_52* pRet);
		
		#endregion

		#region API wrapper functions


        /// <summary>
        /// Maps the shared command enum onto this library's numbering. Any value outside the three
        /// known commands throws instead of being passed on.
        /// </summary>
        private eDMA_COMMAND_52 ConvertCommand(eDMA_COMMAND cmd)
        {
            switch (cmd) 
            {
                case eDMA_COMMAND.DmaPause:
                    return eDMA_COMMAND_52.DmaPause;
                case eDMA_COMMAND.DmaResume:
                    return eDMA_COMMAND_52.DmaResume;
                case eDMA_COMMAND.DmaAbort:
                    return eDMA_COMMAND_52.DmaAbort;
                default:
                    throw new exIDMA("Invalid DMA command!");
            }
        }

        // Converts return code from PLX_API to equivalent in PlxApiAPI
        private static RETURN_CODE ConvertReturnCode(RETURN_CODE_52 ret)
        {
            // The default branch overwrites this cast for any code not listed. In effect, unknown
            // codes become ApiFailed.
            RETURN_CODE rc = (RETURN_CODE)ret;
            switch (ret)
            {
                case RETURN_CODE_52.ApiConfigAccessFailed:
                    rc = RETURN_CODE.ApiConfigAccessFailed;
                    break;
                case RETURN_CODE_52.ApiDmaChannelInvalid:
                    rc = RETURN_CODE.ApiDmaChannelInvalid;
                    break;
                case RETURN_CODE_52.ApiDmaChannelUnavailable:
                    rc = RETURN_CODE.ApiDmaChannelUnavailable;
                    break;
                // An invalid DMA command is reported as an invalid channel. Callers cannot tell
                // the two apart.
                case RETURN_CODE_52.ApiDmaCommandInvalid:
                    rc = RETURN_CODE.ApiDmaChannelInvalid;
                    break;
                case RETURN_CODE_52.ApiDmaDone:
                    rc = RETURN_CODE.ApiDmaDone;
                    break;
                case RETURN_CODE_52.ApiDmaInProgress:
                    rc = RETURN_CODE.ApiDmaInProgress;
                    break;
                case RETURN_CODE_52.ApiDmaInvalidChannelPriority:
                    rc = RETURN_CODE.ApiDmaInvalidChannelPriority;
                    break;
                case RETURN_CODE_52.ApiDmaPaused:
                    rc = RETURN_CODE.ApiDmaPaused;
                    break;
                // Both scatter-gather page errors collapse into the general failure code.
                case RETURN_CODE_52.ApiDmaSglPagesGetError:
                    rc = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_52.ApiDmaSglPagesLockError:
                    rc = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_52.ApiFailed:
                    rc = RETURN_CODE.ApiFailed;
                    break;
                case RETURN_CODE_52.ApiHSNotSupported:
                    rc = RETURN_CODE.ApiHSNotSupported;
                    break;
                case RETURN_CODE_52.ApiInsufficientResources:
                    rc = RETURN_CODE.ApiInsufficientResources;
                    break;
                case RETURN_CODE_52.ApiInvalidAccessType:
                    rc = RETURN_CODE.ApiInvalidAccessType;
                    break;
                case RETURN_CODE_52.ApiInvalidAddress:
                    rc = RETURN_CODE.ApiInvalidAddress;
                    break;
                case RETURN_CODE_52.ApiInvalidBusIndex:
                    rc = RETURN_CODE.ApiInvalidBusIndex;
                    break;
                case RETURN_CODE_52.ApiInvalidData:
                    rc = RETURN_CODE.ApiInvalidData;
                    break;
                case RETURN_CODE_52.ApiInvalidDeviceInfo:
                    rc = RETURN_CODE.ApiInvalidDeviceInfo;
                    break;
                case RETURN_CODE_52.ApiInvalidDriverVersion:
                    rc = RETURN_CODE.ApiInvalidDriverVersion;
                    break;
                case RETURN_CODE_52.ApiInvalidHandle:
                    rc = RETURN_CODE.ApiInvalidHandle;
                    break;
                case RETURN_CODE_52.ApiInvalidIndex:
                    rc = RETURN_CODE.ApiInvalidIndex;
                    break;
                case RETURN_CODE_52.ApiInvalidIopSpace:
                    rc = RETURN_CODE.ApiInvalidIopSpace;
                    break;
                case RETURN_CODE_52.ApiInvalidOffset:
                    rc = RETURN_CODE.ApiInvalidOffset;
                    break;
                case RETURN_CODE_52.ApiInvalidPciSpace:
                    rc = RETURN_CODE.ApiInvalidPciSpace;
                    break;
                case RETURN_CODE_52.ApiInvalidPowerState:
                    rc = RETURN_CODE.ApiInvalidPowerState;
                    break;
                case RETURN_CODE_52.ApiInvalidSize:
                    rc = RETURN_CODE.ApiInvalidSize;
                    break;
                case RETURN_CODE_52.ApiLastError:
                    rc = RETURN_CODE.ApiLastError;
                    break;
                case RETURN_CODE_52.ApiMuFifoEmpty:
                    rc = RETURN_CODE.ApiMuFifoEmpty;
                    break;
                case RETURN_CODE_52.ApiMuFifoFull:
                    rc = RETURN_CODE.ApiMuFifoFull;
                    break;
                case RETURN_CODE_52.ApiNoActiveDriver:
                    rc = RETURN_CODE.ApiNoActiveDriver;
                    break;
                case RETURN_CODE_52.ApiNullParam:
                    rc = RETURN_CODE.ApiNullParam;
                    break;
                case RETURN_CODE_52.ApiPowerDown:
                    rc = RETURN_CODE.ApiPowerDown;
                    break;
                case RETURN_CODE_52.ApiSuccess:
                    rc = RETURN_CODE.ApiSuccess;
                    break;
                case RETURN_CODE_52.ApiUnsupportedFunction:
                    rc = RETURN_CODE.ApiUnsupportedFunction;
                    break;
                case RETURN_CODE_52.ApiVPDNotSupported:
                    rc = RETURN_CODE.ApiVPDNotSupported;
                    break;
                case RETURN_CODE_52.ApiWaitCanceled:
                    rc = RETURN_CODE.ApiWaitCanceled;
                    break;
                case RETURN_CODE_52.ApiWaitTimeout:
                    rc = RETURN_CODE.ApiWaitTimeout;
                    break;
                default:
                    rc= RETURN_CODE.ApiFailed;
                    break;
            }
            return rc;
        }

        // Wrapper function used to find a device based on its bus/slot assignment
        // In:
        //       pDevice - The PLX API Device Find Structure which contains the bus/slot parameters
        //       DeviceNumber - Set the device number
        // Out:
        //       pDevice - Returns the API Index and Device Number.
        //
        // 
        private static RETURN_CODE Find(ref DEVICE_KEY_52 pDevice, SByte DeviceNumber)
        {
            return ConvertReturnCode(PlxPci_DeviceFind(ref pDevice, DeviceNumber));
        }

        // Wrapper function to open and configure a specified device
        // In:
        //       pDevice - The PLX API Device Find Structure that was outputted by the function 'Find'
        // Out:
        //       pHandle - A Handle for the opened device

        private RETURN_CODE Open(ref DEVICE_KEY_52 pDevice, out DEVICE_OBJECT_52 pHandle)
        {
            RETURN_CODE rc = ConvertReturnCode(PlxPci_DeviceOpen(ref pDevice,out pHandle));
            return rc;
        }

        // Wrapper function to close a device
        // In:
        //       pDevice - Handle to device to close
        private RETURN_CODE Close(ref DEVICE_OBJECT_52 pDevice)
        {
            return ConvertReturnCode(PlxPci_DeviceClose(ref pDevice));
        }

        // Function used to map a PCI BAR in user space
        // In:
        //       pDevice - Handle to device to map memory from
        //       BarIndex - The BAR to map
        private RETURN_CODE BarMap(ref DEVICE_OBJECT_52 pDevice, SByte BarIndex,ref UIntPtr pVa)
        {
            RETURN_CODE rc = ConvertReturnCode(PlxPci_PciBarMap(ref pDevice, BarIndex,ref pVa));
            return rc;
        }

        // Function to unmap a region mapped in user space 
        // In:
        //       pDevice - Handle to device to map memory from
        private RETURN_CODE BarUnmap(ref DEVICE_OBJECT_52 pDevice,UIntPtr pVa)
        {
            RETURN_CODE rc = ConvertReturnCode(PlxPci_PciBarUnmap(ref pDevice,ref pVa));
            // Only ApiInvalidAddress is turned into an exception. Every other failure is returned
            // as a code.
            if (rc == RETURN_CODE.ApiInvalidAddress)
            {
                throw new exHardware("Invalid Address in BarUnMap");
            }
            return rc;
        }


        #endregion
		#endregion

        /*                                             * Pci9656RRD - RamRod Hardware                             **/


              #region DUMP REGS
        unsafe public string DumpRegs(UIntPtr A)
        {
            // Reads 256 bytes straight from the address given, so A must point to at least 256
            // readable bytes. The output has 16 bytes per line with a dash after the eighth. For
            // example, the second line starts with "010: ".
            byte* p = (byte*)(void*)A;
            string s = "000: ";
            for (int i = 0; i < 256; i++)
            {
                s = s + p[i].ToString("X2") + " ";
                if ((i + 1) % 8 == 0 && (i + 1) % 16 != 0)
                {
                    s += "- ";
                }
                if ((i + 1) % 16 == 0)
                {
                    s += "\n";
                    // Skipping the prefix after the last byte keeps the dump from ending in a
                    // dangling offset label.
                    if (i < 255) { s = s + (i + 1).ToString("X3") + ": "; }
                }
            }
            return (s);
        }
        #endregion

		#region hardware definitions	
        private const SByte BAR_PORT_0 = 0;
        private const SByte BAR_PORT_3 = 3;

        private const int DEFAULT_DMA_CHANNEL = 0;

        // Power control
        private const Int16 PECS_PWRMNGCSR = 0x44;
        private const int POWER_STATE_D0 = 0;
        private const int POWER_STATE_D1 = 1;
        private const int POWER_STATE_D3_HOT = 3;
        /// <summary>
        /// Wait time in milliseconds after each power-state write in SoftReset.
        /// </summary>
        private const int POWER_RESET_SLEEP_TIME = 250;
        #endregion

		#region ctor, dtor


        #region global variable declarations
        private DEVICE_OBJECT_52 Device;
        #endregion

        public ALPLX_52()
            : this(0)
        { }
        // constructor to open the board and map address of the FPGA PCI bars
        public unsafe ALPLX_52(Int64 BoardNumber)
            {
                Device = new DEVICE_OBJECT_52();
                Device.PciBar = new PLX_PCI_BAR_PROP_52[6];
                Device.PciBarVa = new UInt64[6];
                Device.BarMapRef = new SByte[6];
                Device.Reserved = new UInt32[8];
                DEVICE_KEY_52 pDev = new DEVICE_KEY_52();
                // All-ones tag and -1 fields act as wildcards, so Find matches any board with this
                // vendor ID. BoardNumber then selects which match is used.
                pDev.IsValidTag = 0xFFFFFFFF;
                pDev.bus = pDev.slot = pDev.function = -1;  // use default bus, slot, and function
                pDev.VendorId = 0x1832;
                pDev.DeviceId = -1;  // Has to be set to detect the PLX chip model!
                pDev.SubVendorId = pDev.SubDeviceId = pDev.Revision = -1;  // any
                pDev.ApiIndex = pDev.DeviceNumber = -1; // get the next available API index;
                RETURN_CODE retval;
                // 1. The OS's PlxApi is located; Without this all the API calls beyond this point are pointless
                retval = Find(ref pDev, (SByte)BoardNumber);
                if (retval != RETURN_CODE.ApiSuccess)
                {
                    throw new exPLXNotFound();
                }
                else if (pDev.ApiIndex == 9)
                {
                    throw new exPLXNotFound();
                }

                // 2. The device references is opened using pDevice as input and returning Device
                retval = Open(ref pDev, out Device);           // Attempts to open the card

                if (retval != RETURN_CODE.ApiSuccess)
                {
                    throw new exPLXOpenFailed();
                }

                // This check can never be true, because the previous branch already threw on the
                // same condition.
                if (retval != RETURN_CODE.ApiSuccess)    // Still not found?
                {
                    throw new exPLXResetFailed();
                }
                // Map PCI BAR regions
                    UIntPtr p1;
                    p1 = (UIntPtr)0;
                    
                    // BAR 3 is mapped first and becomes the FPGA window used by BurstOn and
                    // BurstOff. If this throws, nothing has been mapped yet.
                    retval = BarMap(ref Device, BAR_PORT_3, ref p1);
                    if (retval != RETURN_CODE.ApiSuccess)
                    {
                        throw new exPLXBarMapFailed();
                    }
                    
                    _FPGAMMaddr = (byte*)(void*)p1;
                    // Map the PLX Config region
                    UIntPtr p;
                    p = (UIntPtr)0;
                    
                       // BAR 0 is the chip's own register window. If this mapping fails after BAR
                       // 3 succeeded, the constructor throws with BAR 3 still mapped.
                       retval = BarMap(ref Device, BAR_PORT_0, ref p);
                    
                    if (retval != RETURN_CODE.ApiSuccess)
                    {
                        throw new exPLXBarMapFailed();
                    }
                    _PLXMMaddr = (byte*)(void*)p;
                    _MemoryMapAddress = _FPGAMMaddr;
                    _PLXMemoryMapAddress = _PLXMMaddr;
               // Get local copy of pci registers
                    RETURN_CODE_52 retv2;
                    unsafe
                    {

                        // Caches the first 21 configuration dwords, offsets 0x00 to 0x50 in steps
                        // of 4. Function 0 is always used, and the per-read return code is
                        // ignored.
                        for (int i = 0; i < 21; i++)
                        {
                            _PciConfigRegs[i] = (Int32)PlxPci_PciRegisterRead(pDev.bus, pDev.slot, 0, (Int16)(i*4), &retv2);

                        }
                    }
                    // Default channel descriptor passed to DmaOpen. SetDMADesc can change only its
                    // low four bits.
                    DMADesc = 0x4617;
            }


        // destructor called when instatiating object is disposed. Free Plx Memory Space and Register Space and close device
        //       The destructor is called in any case, even if the contructor failed. We check for valid pointers!
        public void Dispose()
        {
                Dispose(true);
                GC.SuppressFinalize(this);
            
        }
        
        /// <summary>
        /// Cleanup runs only on an explicit Dispose. The finalizer path does nothing, so an
        /// undisposed object keeps its mappings and handle.
        /// </summary>
        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Any exception during unmap or close is swallowed, so Dispose never throws.
                // BarUnmap can throw on an invalid address, which is why the try is needed.
                try
                {
                    // Free memory mapped regions
                    UIntPtr p1 = (UIntPtr)((void*)_FPGAMMaddr);
                    if (p1 != System.UIntPtr.Zero)
                    {
                        BarUnmap(ref Device, p1);
                    }
                    // Nulling each pointer after unmapping stops a second Dispose from unmapping
                    // the same region again.
                    _FPGAMMaddr = null;
                    p1 = (UIntPtr)((void*)_PLXMMaddr);
                    if (p1 != System.UIntPtr.Zero)
                    {
                        BarUnmap(ref Device, p1);
                    }
                    _PLXMMaddr = null;
                    // close the device cleanup
                    Close(ref Device);
                }
                catch
                {
                }
            }
        }
        ~ALPLX_52()
        {
            Dispose(false);
        }
		#endregion

		#region PLX_API methods
		
        //set dma to on
        public RETURN_CODE DmaOpen(int Channel)
        {
            DMA_CHANNEL_PROP_52 DmaChProp = new DMA_CHANNEL_PROP_52();
            DmaChProp.Value1 = DMADesc;


            RETURN_CODE_52 retCode = PlxPci_DmaChannelOpen(ref Device, (SByte)Channel, ref DmaChProp);
            return ConvertReturnCode(retCode);
        }

        //Close Dma
        public RETURN_CODE DmaClose(int Channel)
        {
            return ConvertReturnCode(PlxPci_DmaChannelClose(ref Device, (SByte)Channel));
        }

        //Just for completeness, for ChainBlock mode do not use Simple!
        public RETURN_CODE DmaStatus(int Channel)
        {
            return ConvertReturnCode(PlxPci_DmaStatus(ref Device, (SByte)Channel));
        }

        public RETURN_CODE DmaControl(int Channel, eDMA_COMMAND Cmd)
        {
            eDMA_COMMAND_52 xCmd = ConvertCommand(Cmd);
            return ConvertReturnCode(PlxPci_DmaControl(ref Device, (SByte)Channel, xCmd));
        }

		#endregion

		#region PCI access methods

        /// <summary>
        /// Runs one blocking DMA from the card into buffer. Closing the channel before opening it
        /// clears any channel left open by an earlier failure.
        /// </summary>
        public unsafe void  DoDMATransferWithSize(byte[] buffer, int Size)
        {
            DmaClose(0);
            DmaOpen(0);
            int TSize = Size;
            fixed (byte* pBuffer = buffer)
            {

                DMA_PARAMS_52 DmaSingle = new DMA_PARAMS_52();
                DmaSingle.ByteCount = (UInt32)TSize;
                // Size must not exceed buffer.Length, because the card writes ByteCount bytes
                // starting at the pinned address.
                DmaSingle.LocalAddr = 0x40;
                DmaSingle.PciAddrLow = (UInt32)pBuffer;
                if (sizeof(byte*) == 8)
                {
                    // On 64-bit processes the upper half of the user address goes in PciAddrHigh
                    // and is copied into the union filler. On 32-bit processes both fields stay
                    // zero.
                    DmaSingle.PciAddrHigh = (UInt32)((UInt64)pBuffer >> 32);
                    DmaSingle.FILLFORUNION = DmaSingle.PciAddrHigh;
                }

                DmaSingle.Flags = 0x2;
                // Timeout passed to the library for this transfer.
                UInt64 DmaTimeout = 1000;
                RETURN_CODE_52 retcode = PlxPci_DmaTransferUserBuffer(ref Device, 0, &DmaSingle, DmaTimeout);
                if (retcode != RETURN_CODE_52.ApiSuccess)
                {
                    // A failed transfer return aborts and closes the channel and throws.
                    DmaControl(0, eDMA_COMMAND.DmaAbort);
                    DmaClose(0);
                    throw new exIDMA(String.Format("DMA Error {0}", ConvertReturnCode(retcode)));
                }

                RETURN_CODE ret;
                // Status is read before the channel is closed. Anything other than ApiDmaDone
                // aborts the channel and throws.
                ret = DmaStatus(0);
                DmaClose(0);
                if (ret != RETURN_CODE.ApiDmaDone)
                {
                    DmaControl(0, eDMA_COMMAND.DmaAbort);
                    string s = String.Format("DMA Error/TimeOut {0}", ret);
                    throw new exIDMA(s);
                }
            }

        }

        /// <summary>
        /// Same sequence as the array overload, but the caller must keep the memory pinned and at
        /// least Size bytes long for the whole call. A failed transfer return code throws.
        /// </summary>
        public unsafe void DoDMATransferWithSize(void* buffer, int Size)
        {
            DmaClose(0);
            DmaOpen(0);
            int TSize = Size;

            DMA_PARAMS_52 DmaSingle = new DMA_PARAMS_52();
            DmaSingle.ByteCount = (UInt32)TSize;
            DmaSingle.LocalAddr = 0x40;
            DmaSingle.PciAddrLow = (UInt32)buffer;
            if (sizeof(byte*) == 8)
            {
                DmaSingle.PciAddrHigh = (UInt32)((UInt64)buffer >> 32);
                DmaSingle.FILLFORUNION = DmaSingle.PciAddrHigh;
            }

            DmaSingle.Flags = 0x2;
            UInt64 DmaTimeout = 1000;
            RETURN_CODE_52 retcode = PlxPci_DmaTransferUserBuffer(ref Device, 0, &DmaSingle, DmaTimeout);
            if (retcode != RETURN_CODE_52.ApiSuccess)
            {
                DmaControl(0, eDMA_COMMAND.DmaAbort);
                DmaClose(0);
                throw new exIDMA(String.Format("DMA Error {0}", ConvertReturnCode(retcode)));
            }
            RETURN_CODE ret;
            ret = DmaStatus(0);
            DmaClose(0);
            if (ret != RETURN_CODE.ApiDmaDone)
            {
                DmaControl(0, eDMA_COMMAND.DmaAbort);
                throw new exIDMA("DMA TimeOut");
            }
        }
		#endregion

        #region EEPROM handling methods
        // reads the whole 256 Byte EEprom Memory
        public void SerialEepromRead(byte[] buffer) // 
        {
            // The EEPROM image is always exactly 256 bytes. Any other buffer length throws before
            // any read is made.
            if (buffer.Length != 256)
            {
                throw new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size.");

            }

            SerialRead(buffer, 256);
        }
        #endregion

		#region device access via PLX_API methods
		
        // This function is used to perform a PCIe link reset
        public void Reset()
        {
            PlxPci_DeviceReset(ref Device);
        }

        public void SoftReset()
        {
            // Register at offset 0x00 is the PCI Device/Vendor ID register. Read PLX Device/Vendor ID from local copy

            if (((_PciConfigRegs[0] & 0xFFFF0000) >> 16) == 0x8311)
                {
                        // Write D3hot to Power Management CSR
                        PlxPci_PciRegisterWriteFast(ref Device, PECS_PWRMNGCSR, (POWER_STATE_D3_HOT));
                        Thread.Sleep(POWER_RESET_SLEEP_TIME);

                        // Write D0 to Power Management CSR
                        PlxPci_PciRegisterWriteFast(ref Device, PECS_PWRMNGCSR, POWER_STATE_D0);
                        Thread.Sleep(POWER_RESET_SLEEP_TIME);
                  
                }
        }

        // Write DMADesc
        public void SetDMADesc(int val)
        {
            // Keeps the upper bits and replaces only the low four. For example, 0x4617 with val
            // 0x5 gives 0x4615. The new value takes effect at the next DmaOpen.
            int D = (int)(DMADesc & 0xfffffff0);
            D |= (val & 0xf);
            DMADesc = D;
        }
        #endregion

        #region EEPROM related stuff

        // writes the whole EEProm Memory of 256 bytes
        public void SerialEepromWrite(byte[] buffer)
        {
            if (buffer.Length != 256)
            {
                throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size.");
            }
            SerialWrite(buffer, 256);
        }

        private void SerialWrite(byte[] pBuff, int size)
        {
            UInt32 x;

            // Writes one dword per 4-byte step. The byte order must mirror SerialRead: bytes
            // 0,1,2,3 go to bits 16,24,0,8. A round trip restores the buffer unchanged.
            for (Int16 i = 0; i < size; i += 4)
            {
                x = (UInt32)pBuff[i] << 16;
                x += (UInt32)pBuff[i + 1] << 24;
                x += (UInt32)pBuff[i + 2];
                x += (UInt32)pBuff[i + 3] << 8;
                if (PlxPci_EepromWriteByOffset(ref Device, i, x) != RETURN_CODE_52.ApiSuccess)
                {
                    throw new exPLXEEPROM("EEPROM write failed.");
                }
            }
        }
        #endregion

        #region numbers of cards

        // Counts the boards found through the Api, skipping those with API index 9.
        static public Int64 GetNumberofBoards()
        {
            Int64 result = 0;
            try
            {
                    RETURN_CODE retval = RETURN_CODE.ApiSuccess;
                    Int32 nboards = 0;
                    // Probes increasing device numbers until Find stops succeeding. nboards counts
                    // every match so indexing stays correct, while result skips boards with API
                    // index 9.
                    while (retval == RETURN_CODE.ApiSuccess)
                    {
                        DEVICE_KEY_52 pDev = new DEVICE_KEY_52();
                        pDev.IsValidTag = 0xFFFFFFFF;
                        pDev.bus = pDev.slot = pDev.function = -1;  // use default bus, slot, and function
                        pDev.VendorId = (Int16)0x1832;
                        pDev.DeviceId = -1;  // Has to be set to detect the PLX chip model!
                        pDev.SubVendorId = pDev.SubDeviceId = pDev.Revision = -1;  // any
                        pDev.ApiIndex = pDev.DeviceNumber = -1; // get the next available API index;
                         retval = Find(ref pDev, (SByte)nboards);
                         if (retval == RETURN_CODE.ApiSuccess)
                         {
                             nboards++;
                             if (pDev.ApiIndex != 9)
                             {
                                 result++;
                             }
                         }
                    }
               
            }
            catch
            {
                // Any exception, such as a missing DLL, is reported as zero boards.
                result = 0;
            }
            return (result);
        }
        #endregion

        #region serial handling methods

        private void SerialRead(byte[] pBuff, int size)
        {
            UInt32 buf = 0;

            for (Int16 i = 0; i < size; i += 4)
            {
                unsafe
                {
                    PlxPci_EepromReadByOffset(ref Device, i, (UIntPtr)(void*)(&buf));
                }
                // Unpacks in the order SerialWrite packs: bytes 0,1,2,3 come from bits 16,24,0,8
                // of the dword.
                pBuff[i] = (byte)((buf & 0x00ff0000) >> 16);
                pBuff[i + 1] = (byte)((buf & 0xff000000) >> 24);
                pBuff[i + 2] = (byte)(buf & 0x000000ff);
                pBuff[i + 3] = (byte)((buf & 0x0000ff00) >> 8);
            }
        }
        #endregion

        #region burst handling
        /// <summary>
        /// Clears bit 0 of the FPGA register byte at offset 0xF9, leaving the other bits unchanged.
        /// Requires the BAR 3 mapping, so it is invalid after Dispose.
        /// </summary>
        unsafe public void BurstOff()
        {
            *(_FPGAMMaddr + 0xf9) &= 0xfe;
        }
        unsafe public void BurstOn()
        {
            *(_FPGAMMaddr + 0xf9) |= 0x01;
        }



        #endregion
    }
}
