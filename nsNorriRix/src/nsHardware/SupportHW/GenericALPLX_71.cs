/*
 * Wraps the native PlxApi710 library so the program can reach one PCI board through IGenericALPLX.
 * The constructor finds a board by number and opens it into the Device field, and every later call
 * passes that same struct by reference to the native functions, so construction must succeed
 * before any other member is used. Native status codes are translated into RETURN_CODE, and
 * failures in find, open, mapping or EEPROM access become exceptions. Also provides a static board
 * count, 256-byte EEPROM read and write, a reset, and a one-bit toggle through BAR 0; Dispose and
 * the finalizer close the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsHardware.SupportHW
{
    public class GenericALPLX_71 : IGenericALPLX, IDisposable
    {
        /// <summary>
        /// Open handle state obtained in the constructor. It is replaced wholesale by the out
        /// parameter of Open and is then passed by ref to every native call, so the native side may
        /// update it in place.
        /// </summary>
        private DEVICE_OBJECT_71 Device;

        #region unmanaged Delegates
        // Plx Calls
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceFind([In] ref DEVICE_KEY_71 pDevice, sbyte DeviceNumber);
        /// <summary>
        /// Each import uses the Cdecl calling convention and the types declared below, whose
        /// layouts must stay in step with the native library. EepromPresent, PciRegisterRead and
        /// PciRegisterReadFast return their data as int and report status through a RETURN_CODE_71
        /// pointer. EepromReadByOffset takes the address of a caller's 32-bit buffer as a UIntPtr,
        /// while EepromWriteByOffset takes the value itself.
        /// </summary>
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceOpen([In] ref DEVICE_KEY_71 pDevice, [Out] out DEVICE_OBJECT_71 pHandle);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceClose(ref DEVICE_OBJECT_71 pDevice);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PlxPci_DeviceReset([In] ref DEVICE_OBJECT_71 pDevice);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciBarMap(ref DEVICE_OBJECT_71 pDevice, sbyte BarIndex, ref UIntPtr pVa);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciBarUnmap(ref DEVICE_OBJECT_71 pDevice, ref UIntPtr pVa);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaStatus(ref DEVICE_OBJECT_71 pDevice, sbyte Channel);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaChannelClose(ref DEVICE_OBJECT_71 pDevice, sbyte Channel);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaChannelOpen(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, ref DMA_CHANNEL_PROP_71 pDesc);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaControl(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, eDMA_COMMAND_71 cmd);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe RETURN_CODE_71 PlxPci_DmaTransferUserBuffer(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, DMA_PARAMS_71* pTrans, ulong timeout);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxPci_EepromPresent(ref DEVICE_OBJECT_71 pDevice, RETURN_CODE_71* ret);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_EepromReadByOffset(ref DEVICE_OBJECT_71 pDevice, Int16 offset, UIntPtr pBuff);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxPci_PciRegisterRead(sbyte bus, sbyte slot, sbyte function, Int16 offset, RETURN_CODE_71 *pRet);
        [DllImport("PlxApi710.Dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_EepromWriteByOffset(ref DEVICE_OBJECT_71 pDevice, Int16 offset, UInt32 pBuff);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_71 pDevice, Int16 offset, Int32 value);
        [DllImport("PlxApi710.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_71 pDevice, Int16 offset, RETURN_CODE_71 * pRet);
        #endregion


        #region unmanged Enums
        /// <summary>
        /// Only ApiSuccess has an explicit value; each later member is one more than the one
        /// before, so ApiFailed is 0x201 and ApiNullParam is 0x202. Inserting or reordering members
        /// would shift every value after that point.
        /// </summary>
        private enum RETURN_CODE_71 : int
        {
            ApiSuccess = 0x200,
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
            ApiLastError					// last error
        };

        /// <summary>
        /// Native DMA command values; ConvertCommand produces only DmaPause, DmaResume and
        /// DmaAbort.
        /// </summary>
        public enum eDMA_COMMAND_71
        {
            DmaPause = 0,
            DmaPauseImmediate = 1,
            DmaResume = 2,
            DmaAbort = 3
        }
        #endregion


        #region unmanaged Structures
        /// <summary>
        /// Sequential layout makes the marshaller lay fields out in declaration order for the
        /// native call, so field order and widths must not change. Find fills this key in, and
        /// callers read ApiIndex back from it afterwards.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_KEY_71
        {
            public uint IsValidTag;
            public sbyte bus;
            public sbyte slot;
            public sbyte function;
            public UInt16 VendorId;
            public UInt16 DeviceId;
            public UInt16 SubVendorId;
            public UInt16 SubDeviceId;
            public sbyte Revision;
            public UInt16 PlxChip;
            public sbyte PlxRevision;
            public sbyte ApiIndex;
            public sbyte DeviceNumber;
            public sbyte ApiMode;
            public sbyte PlxPort;
            public sbyte NTPortType;
            public sbyte NTPortNum;
            public uint ApiInternal0;
            public uint ApiInternal1;
        };

        /// <summary>
        /// Handle state filled in by the native open call. The ByValArray attributes give the
        /// marshaller fixed counts of 6, 6, 6 and 8 elements, and the constructor allocates arrays
        /// of exactly those sizes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_OBJECT_71
        {
            public uint IsValidTag;
            public DEVICE_KEY_71 Key;
            public IntPtr hDevice;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public PLX_PCI_BAR_PROP_71[] PciBar;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public UInt64[] PciBarVa;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public sbyte[] BarMapRef;
            /// <summary>
            /// Private, but still part of the marshalled layout between BarMapRef and Reserved, so
            /// it must stay in place.
            /// </summary>
            private PHYSICAL_MEM_71 CommonBuffer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt32[] Reserved;
        };

        /// <summary>
        /// Parameter block for opening a DMA channel; field order and sizes must match what the
        /// native call expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DMA_CHANNEL_PROP_71
        {
            public int Flags8600;
            public byte DescriptorPoolTime;
            public byte MaxDescriptorFetch;
            public ushort ReadReqDelayClocks;
            public int Value1;
        };

        /// <summary>
        /// Parameter block passed by pointer to the user-buffer transfer; its layout is bound to
        /// the native definition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DMA_PARAMS_71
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

        [StructLayout(LayoutKind.Sequential)]
        private struct PHYSICAL_MEM_71
        {
            public UInt64 UserAddr;  
            public UInt64 PhysicalAddr;
            public UInt64 CpuPhysical;
            public UInt32 Size;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct PLX_PCI_BAR_PROP_71
        {
            public UInt32 BarValue;
            public UInt64 Physical;
            public UInt64 Size;
            public sbyte BITS;
        };

        /// <summary>
        /// The two direction sets share numeric values: PLX_DMA_PCI_TO_LOC and PLX_DMA_USER_TO_PCI
        /// are both 0, and the other pair are both 1. The name chosen only shows which kind of
        /// buffer a transfer involves.
        /// </summary>
        private enum ePLX_DMA_DIR
        {
            PLX_DMA_PCI_TO_LOC = 0, PLX_DMA_LOC_TO_PCI = 1,  		// Generic Buffer
            PLX_DMA_USER_TO_PCI = 0, PLX_DMA_PCI_TO_USER = 1 	// User Buffer
        }

        private enum ePlxApiMethod
        {
            PLX_API_METHOD_DRIVER = 0,			// PLX driver - default
            PLX_API_METHOD_I2C_AARDVARK = 1		// I2C using Aardvark i2c master bridge
        }
        #endregion

        /// <summary>
        /// Translates the program's DMA command into the native enum; any value other than pause,
        /// resume or abort throws exIDMA.
        /// </summary>
        private eDMA_COMMAND_71 ConvertCommand(eDMA_COMMAND cmd)
        {
            switch (cmd)
            {
                case eDMA_COMMAND.DmaPause: return eDMA_COMMAND_71.DmaPause;
                case eDMA_COMMAND.DmaResume: return eDMA_COMMAND_71.DmaResume;
                case eDMA_COMMAND.DmaAbort: return eDMA_COMMAND_71.DmaAbort;
                default: throw new exIDMA("Invalid DMA command!");
            }
        }

        /// <summary>
        /// Maps each named native status onto RETURN_CODE by name rather than by number, so the two
        /// enums need not share numbering. An integer from the native side that matches no
        /// RETURN_CODE_71 member falls to default and becomes ApiFailed.
        /// </summary>
        private static RETURN_CODE ConvertReturnCode(RETURN_CODE_71 ret)
        {
            // generic for return codes that match
            RETURN_CODE rc = (RETURN_CODE)ret;

            // handle special cases individually
            switch(ret)
            {
                case RETURN_CODE_71.ApiConfigAccessFailed: rc = RETURN_CODE.ApiConfigAccessFailed; break;
                case RETURN_CODE_71.ApiDmaChannelInvalid: rc = RETURN_CODE.ApiDmaChannelInvalid; break;
                case RETURN_CODE_71.ApiDmaChannelUnavailable: rc = RETURN_CODE.ApiDmaChannelUnavailable; break;
                case RETURN_CODE_71.ApiDmaCommandInvalid: rc = RETURN_CODE.ApiDmaChannelInvalid; break;
                case RETURN_CODE_71.ApiDmaDone: rc = RETURN_CODE.ApiDmaDone; break;
                case RETURN_CODE_71.ApiDmaInProgress: rc = RETURN_CODE.ApiDmaInProgress; break;
                case RETURN_CODE_71.ApiDmaInvalidChannelPriority: rc = RETURN_CODE.ApiDmaInvalidChannelPriority; break;
                case RETURN_CODE_71.ApiDmaPaused: rc = RETURN_CODE.ApiDmaPaused; break;
                // Both Sgl page errors collapse to the generic ApiFailed, so callers cannot tell
                // them apart from each other or from a plain failure.
                case RETURN_CODE_71.ApiDmaSglPagesGetError: rc = RETURN_CODE.ApiFailed; break;
                case RETURN_CODE_71.ApiDmaSglPagesLockError: rc = RETURN_CODE.ApiFailed; break;
                case RETURN_CODE_71.ApiFailed: rc = RETURN_CODE.ApiFailed; break;
                case RETURN_CODE_71.ApiHSNotSupported: rc = RETURN_CODE.ApiHSNotSupported; break;
                case RETURN_CODE_71.ApiInsufficientResources: rc = RETURN_CODE.ApiInsufficientResources; break;
                case RETURN_CODE_71.ApiInvalidAccessType: rc = RETURN_CODE.ApiInvalidAccessType; break;
                case RETURN_CODE_71.ApiInvalidAddress: rc = RETURN_CODE.ApiInvalidAddress; break;
                case RETURN_CODE_71.ApiInvalidBusIndex: rc = RETURN_CODE.ApiInvalidBusIndex; break;
                case RETURN_CODE_71.ApiInvalidData: rc = RETURN_CODE.ApiInvalidData; break;
                case RETURN_CODE_71.ApiInvalidDeviceInfo: rc = RETURN_CODE.ApiInvalidDeviceInfo; break;
                case RETURN_CODE_71.ApiInvalidDriverVersion: rc = RETURN_CODE.ApiInvalidDriverVersion; break;
                case RETURN_CODE_71.ApiInvalidHandle: rc = RETURN_CODE.ApiInvalidHandle; break;
                case RETURN_CODE_71.ApiInvalidIndex: rc = RETURN_CODE.ApiInvalidIndex; break;
                case RETURN_CODE_71.ApiInvalidIopSpace: rc = RETURN_CODE.ApiInvalidIopSpace; break;
                case RETURN_CODE_71.ApiInvalidOffset: rc = RETURN_CODE.ApiInvalidOffset; break;
                case RETURN_CODE_71.ApiInvalidPciSpace: rc = RETURN_CODE.ApiInvalidPciSpace; break;
                case RETURN_CODE_71.ApiInvalidPowerState: rc = RETURN_CODE.ApiInvalidPowerState; break;
                case RETURN_CODE_71.ApiInvalidSize: rc = RETURN_CODE.ApiInvalidSize; break;
                case RETURN_CODE_71.ApiLastError: rc = RETURN_CODE.ApiLastError; break;
                case RETURN_CODE_71.ApiMuFifoEmpty: rc = RETURN_CODE.ApiMuFifoEmpty; break;
                case RETURN_CODE_71.ApiMuFifoFull: rc = RETURN_CODE.ApiMuFifoFull; break;
                case RETURN_CODE_71.ApiNoActiveDriver: rc = RETURN_CODE.ApiNoActiveDriver; break;
                case RETURN_CODE_71.ApiNullParam: rc = RETURN_CODE.ApiNullParam; break;
                case RETURN_CODE_71.ApiPowerDown: rc = RETURN_CODE.ApiPowerDown; break;
                case RETURN_CODE_71.ApiSuccess: rc = RETURN_CODE.ApiSuccess; break;
                case RETURN_CODE_71.ApiUnsupportedFunction: rc = RETURN_CODE.ApiUnsupportedFunction; break;
                case RETURN_CODE_71.ApiVPDNotSupported: rc = RETURN_CODE.ApiVPDNotSupported; break;
                case RETURN_CODE_71.ApiWaitCanceled: rc = RETURN_CODE.ApiWaitCanceled; break;
                case RETURN_CODE_71.ApiWaitTimeout: rc = RETURN_CODE.ApiWaitTimeout; break;
                default: rc = RETURN_CODE.ApiFailed; break;
            }
            return rc;
        }

        /// <summary>
        /// Static so GetNumberofBoards can call it without an instance. The key is passed by ref,
        /// so whatever the native call writes into it is visible to the caller.
        /// </summary>
        private static RETURN_CODE Find(ref DEVICE_KEY_71 pDevice, sbyte DeviceNumber)
        {
            RETURN_CODE ret = ConvertReturnCode(GenericALPLX_71.PlxPci_DeviceFind(ref pDevice, DeviceNumber));
            return ret;
        }

        /// <summary>
        /// The out parameter overwrites the whole DEVICE_OBJECT_71 passed in, including any arrays
        /// allocated before the call.
        /// </summary>
        private RETURN_CODE Open(ref DEVICE_KEY_71 pDevice, out DEVICE_OBJECT_71 pHandle)
        {
            RETURN_CODE ret = ConvertReturnCode(GenericALPLX_71.PlxPci_DeviceOpen(ref pDevice, out pHandle));
            return ret;
        }

        private RETURN_CODE Close(ref DEVICE_OBJECT_71 pDevice)
        {
            return ConvertReturnCode(GenericALPLX_71.PlxPci_DeviceClose(ref pDevice));
        }

        /// <summary>
        /// On success pVa holds the address the BAR is mapped at in this process; BarUnmap releases
        /// it.
        /// </summary>
        private RETURN_CODE BarMap(ref DEVICE_OBJECT_71 pDevice, sbyte BarIndex, ref UIntPtr pVa)
        {
            RETURN_CODE ret = ConvertReturnCode(GenericALPLX_71.PlxPci_PciBarMap(ref pDevice, BarIndex, ref pVa));
            return ret;
        }

        /// <summary>
        /// Only ApiInvalidAddress raises exHardware. Every other code, failures included, is
        /// returned to the caller.
        /// </summary>
        private RETURN_CODE BarUnmap(ref DEVICE_OBJECT_71 pDevice, UIntPtr pVa)
        {
            RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarUnmap(ref pDevice, ref pVa));
            if (ret == RETURN_CODE.ApiInvalidAddress)
                throw new exHardware("Invalid Address in BarUnMap");
            return ret;
        }

        /// <summary>
        /// Opens board number 0.
        /// </summary>
        public GenericALPLX_71() : this(0) {} 

        /// <summary>
        /// Throws exPLXNotFound when Find does not succeed for BoardNumber or when the found key's
        /// ApiIndex is 0x0A, and exPLXOpenFailed when opening fails.
        /// </summary>
        public GenericALPLX_71(long BoardNumber)
        { 
            // Arrays are sized to the SizeConst counts declared on DEVICE_OBJECT_71, so the struct
            // matches its declared layout even before Open fills it.
            Device = new DEVICE_OBJECT_71();
            Device.PciBar = new GenericALPLX_71.PLX_PCI_BAR_PROP_71[6];
            Device.PciBarVa = new ulong[6];
            Device.BarMapRef = new sbyte[6];
            Device.Reserved = new uint[8];

            DEVICE_KEY_71 key = new DEVICE_KEY_71();
            // Every search field set here is all ones (-1 or 0xFFFF). Fields not set, such as
            // PlxChip, ApiMode and the port fields, stay zero.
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

            // BoardNumber is narrowed to sbyte unchecked, so values above 127 wrap: 200 becomes
            // -56.
            RETURN_CODE rc = Find(ref key, (sbyte)BoardNumber);
            if (rc != RETURN_CODE.ApiSuccess)
                throw new exPLXNotFound();

            // need to check if device is free before assigning
            if(key.ApiIndex == 0x0A)
                throw new exPLXNotFound();
            // Open runs only for a key that Find has just filled in and that passed the ApiIndex
            // check.
            rc = Open(ref key, out Device);
            if (rc != RETURN_CODE.ApiSuccess)
                throw new exPLXOpenFailed();
        }

        /// <summary>
        /// Errors from Close are swallowed so disposal never throws. SuppressFinalize stops the
        /// finalizer from closing the handle again after an explicit Dispose.
        /// </summary>
        public void Dispose() 
        {
            try { Close(ref Device); } catch {}
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the handle for instances that were never disposed explicitly.
        /// </summary>
        ~GenericALPLX_71()
        {
            Dispose();
        }
        
        /// <summary>
        /// Counts boards by calling Find for index 0, 1, 2 and onward until the first non-success.
        /// Any exception, such as the native library failing to load, makes the count 0.
        /// </summary>
        public static long GetNumberofBoards()
        {
            long numBoards = 0;
            try
            {
                RETURN_CODE ret = RETURN_CODE.ApiSuccess;

                int index = 0;
                while (ret == RETURN_CODE.ApiSuccess)
                {
                    // A fresh key each pass keeps fields written by the previous Find out of the
                    // next search.
                    DEVICE_KEY_71 key = new DEVICE_KEY_71();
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

                    ret = Find(ref key, (sbyte)index);
                    if (ret == RETURN_CODE.ApiSuccess)
                    {
                        index++;
                        // Boards whose key comes back with ApiIndex 0x09 advance the index but are
                        // not counted. Example: devices are found at 0, 1 and 2, one of them
                        // reports 0x09, and Find fails at 3, so the result is 2.
                        if (key.ApiIndex != 0x09) numBoards++;
                    }
                }
            }
            catch 
            { 
                numBoards = 0; 
            }
            return numBoards;
        }

        #region serial eeprom
        /// <summary>
        /// Reads size bytes as 32-bit words at byte offsets 0, 4, 8 and onward, so size must be a
        /// multiple of 4 and no larger than pBuff. The public wrapper passes 256, giving 64 reads
        /// at offsets 0 through 252. A failed read throws exPLXEEPROM, and bytes from earlier words
        /// stay in the buffer.
        /// </summary>
        unsafe private void SerialRead(byte[] pBuff, int size)
        {
            UInt32 temp = 0;
            Int16 i;

            for (i = 0; i < size; i += 4)
            {
                // temp is a stack local, so its address stays fixed while the native call writes
                // the word into it.
                if (PlxPci_EepromReadByOffset(ref Device, i, ((UIntPtr)(void*)((UInt32*)&temp))) != RETURN_CODE_71.ApiSuccess)
                    throw new exPLXEEPROM("EEPROM read failed in SerialRead.");
                // Each word is stored with its 16-bit halves swapped and each half low byte first:
                // temp 0xAABBCCDD becomes the bytes BB, AA, DD, CC.
                pBuff[i] = (byte)((temp & 0x00FF0000) >> 16);
                pBuff[i + 1] = (byte)((temp & 0xFF000000) >> 24);
                pBuff[i + 2] = (byte)(temp & 0x000000FF);
                pBuff[i + 3] = (byte)((temp & 0x0000FF00) >> 8);
            }
        }

        /// <summary>
        /// Packs every 4 buffer bytes into one 32-bit word, the exact inverse of SerialRead. A
        /// failed write throws exPLXEEPROM after earlier words are already in the EEPROM.
        /// </summary>
        private void SerialWrite(byte[] pBuff, int size)
        {
            UInt32 temp;
            Int16 i;

            for (i = 0; i < size; i += 4)
            { 
                // The bytes BB, AA, DD, CC rebuild 0xAABBCCDD, so a buffer filled by
                // SerialEepromRead writes back unchanged.
                temp = (UInt32)pBuff[i] << 16;
                temp += ((UInt32)pBuff[i + 1] << 24);
                temp += (UInt32)pBuff[i + 2];
                temp += ((UInt32)pBuff[i + 3] << 8);
                if (PlxPci_EepromWriteByOffset(ref Device, i, temp) != RETURN_CODE_71.ApiSuccess)
                    throw new exPLXEEPROM("EEPROM write failed in SerialWrite.");
            }
        }

        /// <summary>
        /// Only a buffer of exactly 256 bytes is accepted; a null buffer fails at the Length access
        /// with NullReferenceException.
        /// </summary>
        public void SerialEepromRead(byte[] buffer)
        {
            if (buffer.Length != 256) throw new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size.");
            SerialRead(buffer, 256);
        }

        public void SerialEepromWrite(byte[] buffer)
        {
            if (buffer.Length != 256) throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size.");
            SerialWrite(buffer, 256);
        }
        #endregion

        /// <summary>
        /// The native reset returns no status, so a failure is not reported here.
        /// </summary>
        public void Reset()
        {
            GenericALPLX_71.PlxPci_DeviceReset(ref Device);
        }

        public void ReloadConfigRegisters()
        {
            unsafe
            {
                // This function with reload the config registers to the values stored in the EEPROM.
                // It will work as designed.  No wierd behavior.  However, it seems that this does not also reset
                // the DMA registers properly. Nor does this reset the Post FIFO right.  So take care if you do use it
                // that you also reset the Post FIFO before you start writing...?
                UIntPtr VirtAdr = new UIntPtr(0);
                // Maps BAR 0 into this process. A failed map throws before any pointer is formed.
                RETURN_CODE ret = BarMap(ref Device, 0, ref VirtAdr);
                if (ret != RETURN_CODE.ApiSuccess) throw new exPLXBarMapFailed();
                byte* pointer = (byte*)((UIntPtr)VirtAdr);
                // Reads the byte at offset 0x6F, writes it back with bit 0x20 set, then writes the
                // original value again. This pulses that one bit and leaves the other seven as
                // they were.
                byte val = *(byte*)(pointer + 0x6F);
                *(byte*)(pointer + 0x6F) = (byte)(val | 0x20);
                *(byte*)(pointer + 0x6F) = val;
                VirtAdr = (UIntPtr)(void*)pointer;
                // Hands back the same address BarMap returned. The status is ignored, and only
                // ApiInvalidAddress would surface, as exHardware.
                BarUnmap(ref Device, VirtAdr);
            }
        }
    }
}
