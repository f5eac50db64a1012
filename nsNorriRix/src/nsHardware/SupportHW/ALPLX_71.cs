/*
 * Drives one PCI board through the native PlxApi710 library. The constructor finds the requested
 * board by index among devices matching a fixed vendor key, opens it, maps BAR 3 and BAR 0 into
 * user memory and caches the first 21 configuration dwords. The handle struct Device and the
 * inherited mapped-address fields are shared state that later calls use; Dispose, or else the
 * finalizer, unmaps both BARs and closes the handle. The two DMA transfer methods use channel 0,
 * reopening it each time so the bits held in DMADesc are applied, and judge success by the channel
 * status. EEPROM access moves 256 bytes as 64 byte-swizzled 32-bit words, and most native status
 * codes are translated into the shared RETURN_CODE enum before callers see them.
 */
namespace nsNorriRix.nsHardware.SupportHW
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Each instance holds one opened board; the BAR mappings and the handle are native resources,
    /// so release them with Dispose.
    /// </summary>
    public class ALPLX_71 : ALPLX_Base, IPlx, ISizedRegister, IDisposable
    {
        /// <summary>
        /// Handle for the opened board, filled in by Open in the constructor and passed by ref to
        /// each native device call; Dispose closes it.
        /// </summary>
        private DEVICE_OBJECT_71 Device;

        /// <summary>
        /// Each import uses the Cdecl convention, and the device struct goes by ref so the native
        /// side reads and updates it in place; most wrappers below pass the status through
        /// ConvertReturnCode rather than returning it raw.
        /// </summary>
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceFind(ref DEVICE_KEY_71 pDevice, ushort DeviceNumber);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceOpen(ref DEVICE_KEY_71 pDevice, out DEVICE_OBJECT_71 pHandle);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DeviceClose(ref DEVICE_OBJECT_71 pDevice);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlxPci_DeviceReset(ref DEVICE_OBJECT_71 pDevice);

        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciBarMap(ref DEVICE_OBJECT_71 pDevice, sbyte BarIndex, ref UIntPtr pVa);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciBarUnmap(ref DEVICE_OBJECT_71 pDevice, ref UIntPtr pVa);

        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaStatus(ref DEVICE_OBJECT_71 pDevice, sbyte Channel);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaChannelClose(ref DEVICE_OBJECT_71 pDevice, sbyte Channel);
        /// <summary>
        /// Takes a raw pointer rather than ref so DmaOpen can pass null here and set the properties
        /// in a separate call afterwards.
        /// </summary>
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        unsafe private static extern RETURN_CODE_71 PlxPci_DmaChannelOpen(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, DMA_CHANNEL_PROP_71* pDesc);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaGetProperties(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, ref DMA_CHANNEL_PROP_71 pDesc);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaSetProperties(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, ref DMA_CHANNEL_PROP_71 pDesc);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_DmaControl(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, 
                                                               eDMA_COMMAND_71 cmd);
        /// <summary>
        /// The transfer description goes as a pointer to a stack struct; because UserVa is a raw
        /// address, the caller must keep the user buffer pinned or unmanaged until this call
        /// returns.
        /// </summary>
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        unsafe private static extern RETURN_CODE_71 PlxPci_DmaTransferUserBuffer(ref DEVICE_OBJECT_71 pDevice, sbyte Channel, DMA_PARAMS_71* pTrans, ulong timeout);

        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        unsafe private static extern int PlxPci_EepromPresent(ref DEVICE_OBJECT_71 pDevice, RETURN_CODE_71* ret);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_EepromReadByOffset(ref DEVICE_OBJECT_71 pDevice, short offset, UIntPtr pBuff);
        /// <summary>
        /// Returns the register value itself and reports status through pRet; the constructor calls
        /// it with bus and slot taken from the found key and function 0.
        /// </summary>
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        unsafe private static extern int PlxPci_PciRegisterRead(sbyte bus, sbyte slot, sbyte function, short offset, RETURN_CODE_71* pRet);
        [DllImport(@"PlxApi710.Dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_EepromWriteByOffset(ref DEVICE_OBJECT_71 pDevice, short offset, uint pBuff);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        private static extern RETURN_CODE_71 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_71 pDevice, short offset, int value);
        [DllImport(@"PlxApi710.dll", 
                   CallingConvention=CallingConvention.Cdecl)]
        unsafe private static extern int PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_71 pDevice, short offset, RETURN_CODE_71* pRet);

        /// <summary>
        /// Maps only Pause, Resume and Abort to the native command enum; any other value throws
        /// exIDMA before any native call, and DmaPauseImmediate is never produced.
        /// </summary>
        private eDMA_COMMAND_71 ConvertCommand(eDMA_COMMAND cmd)
        {
            switch (cmd)
            {
                case eDMA_COMMAND.DmaPause:
                    {
                        return eDMA_COMMAND_71.DmaPause;
                    }
                case eDMA_COMMAND.DmaResume:
                    {
                        return eDMA_COMMAND_71.DmaResume;
                    }
                case eDMA_COMMAND.DmaAbort:
                    {
                        return eDMA_COMMAND_71.DmaAbort;
                    }
            }
            throw new exIDMA("Invalid DMA command!");
        }
        
        /// <summary>
        /// Translates case by case rather than by numeric cast, because the native enum starts at
        /// 512 and counts up. The two SGL page errors and any value not listed, such as 600, all
        /// become ApiFailed, so callers cannot tell those apart.
        /// </summary>
        static private RETURN_CODE ConvertReturnCode(RETURN_CODE_71 ret)
        {
            RETURN_CODE newRET;
            switch (ret)
            {
                case RETURN_CODE_71.ApiConfigAccessFailed:
                    {
                        newRET = RETURN_CODE.ApiConfigAccessFailed;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaChannelInvalid:
                    {
                        newRET = RETURN_CODE.ApiDmaChannelInvalid;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaChannelUnavailable:
                    {
                        newRET = RETURN_CODE.ApiDmaChannelUnavailable;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaCommandInvalid:
                    {
                        newRET = RETURN_CODE.ApiDmaChannelInvalid;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaDone:
                    {
                        newRET = RETURN_CODE.ApiDmaDone;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaInProgress:
                    {
                        newRET = RETURN_CODE.ApiDmaInProgress;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaInvalidChannelPriority:
                    {
                        newRET = RETURN_CODE.ApiDmaInvalidChannelPriority;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaPaused:
                    {
                        newRET = RETURN_CODE.ApiDmaPaused;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaSglPagesGetError:
                    {
                        newRET = RETURN_CODE.ApiFailed;
                        break;
                    }
                case RETURN_CODE_71.ApiDmaSglPagesLockError:
                    {
                        newRET = RETURN_CODE.ApiFailed;
                        break;
                    }
                case RETURN_CODE_71.ApiFailed:
                    {
                        newRET = RETURN_CODE.ApiFailed;
                        break;
                    }
                case RETURN_CODE_71.ApiHSNotSupported:
                    {
                        newRET = RETURN_CODE.ApiHSNotSupported;
                        break;
                    }
                case RETURN_CODE_71.ApiInsufficientResources:
                    {
                        newRET = RETURN_CODE.ApiInsufficientResources;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidAccessType:
                    {
                        newRET = RETURN_CODE.ApiInvalidAccessType;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidAddress:
                    {
                        newRET = RETURN_CODE.ApiInvalidAddress;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidBusIndex:
                    {
                        newRET = RETURN_CODE.ApiInvalidBusIndex;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidData:
                    {
                        newRET = RETURN_CODE.ApiInvalidData;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidDeviceInfo:
                    {
                        newRET = RETURN_CODE.ApiInvalidDeviceInfo;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidDriverVersion:
                    {
                        newRET = RETURN_CODE.ApiInvalidDriverVersion;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidHandle:
                    {
                        newRET = RETURN_CODE.ApiInvalidHandle;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidIndex:
                    {
                        newRET = RETURN_CODE.ApiInvalidIndex;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidIopSpace:
                    {
                        newRET = RETURN_CODE.ApiInvalidIopSpace;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidOffset:
                    {
                        newRET = RETURN_CODE.ApiInvalidOffset;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidPciSpace:
                    {
                        newRET = RETURN_CODE.ApiInvalidPciSpace;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidPowerState:
                    {
                        newRET = RETURN_CODE.ApiInvalidPowerState;
                        break;
                    }
                case RETURN_CODE_71.ApiInvalidSize:
                    {
                        newRET = RETURN_CODE.ApiInvalidSize;
                        break;
                    }
                case RETURN_CODE_71.ApiLastError:
                    {
                        newRET = RETURN_CODE.ApiLastError;
                        break;
                    }
                case RETURN_CODE_71.ApiMuFifoEmpty:
                    {
                        newRET = RETURN_CODE.ApiMuFifoEmpty;
                        break;
                    }
                case RETURN_CODE_71.ApiMuFifoFull:
                    {
                        newRET = RETURN_CODE.ApiMuFifoFull;
                        break;
                    }
                case RETURN_CODE_71.ApiNoActiveDriver:
                    {
                        newRET = RETURN_CODE.ApiNoActiveDriver;
                        break;
                    }
                case RETURN_CODE_71.ApiNullParam:
                    {
                        newRET = RETURN_CODE.ApiNullParam;
                        break;
                    }
                case RETURN_CODE_71.ApiPowerDown:
                    {
                        newRET = RETURN_CODE.ApiPowerDown;
                        break;
                    }
                case RETURN_CODE_71.ApiSuccess:
                    {
                        newRET = RETURN_CODE.ApiSuccess;
                        break;
                    }
                case RETURN_CODE_71.ApiUnsupportedFunction:
                    {
                        newRET = RETURN_CODE.ApiUnsupportedFunction;
                        break;
                    }
                case RETURN_CODE_71.ApiVPDNotSupported:
                    {
                        newRET = RETURN_CODE.ApiVPDNotSupported;
                        break;
                    }
                case RETURN_CODE_71.ApiWaitCanceled:
                    {
                        newRET = RETURN_CODE.ApiWaitCanceled;
                        break;
                    }
                case RETURN_CODE_71.ApiWaitTimeout:
                    {
                        newRET = RETURN_CODE.ApiWaitTimeout;
                        break;
                    }
                default:
                    {
                        newRET = RETURN_CODE.ApiFailed;
                        break;
                    }
            }
            return newRET;
        }

        /// <summary>
        /// Static so GetNumberofBoards can call it without an instance. DeviceNumber selects the
        /// n-th device matching the key, counted from 0; on success callers read ApiIndex and
        /// PlxFamily back out of the key.
        /// </summary>
        static private RETURN_CODE Find(ref DEVICE_KEY_71 pDevice, ushort DeviceNumber)
        {
            return ConvertReturnCode(PlxPci_DeviceFind(ref pDevice, DeviceNumber));
        }
        
        /// <summary>
        /// On success pHandle receives the handle struct used by later calls; the constructor
        /// passes the Device field itself as the out target.
        /// </summary>
        private RETURN_CODE Open(ref DEVICE_KEY_71 pDevice, out DEVICE_OBJECT_71 pHandle)
        {
            RETURN_CODE ret = ConvertReturnCode(PlxPci_DeviceOpen(ref pDevice, 
                                                                  out pHandle));
            return ret;
        }

        private RETURN_CODE Close(ref DEVICE_OBJECT_71 pDevice)
        {
            return ConvertReturnCode(PlxPci_DeviceClose(ref pDevice));
        }

        /// <summary>
        /// Maps the BAR numbered BarIndex and writes its user-mode address into pVa; the
        /// constructor turns that address into a byte pointer for register access.
        /// </summary>
        private RETURN_CODE BarMap(ref DEVICE_OBJECT_71 pDevice, sbyte BarIndex, 
                                   ref UIntPtr pVa)
        {
            RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarMap(ref pDevice, 
                                                                 BarIndex, 
                                                                 ref pVa));
            return ret;
        }
        
        /// <summary>
        /// Only ApiInvalidAddress is raised, as exHardware; every other failure comes back as a
        /// return code. Dispose calls this inside a catch-all, so that exception does not leave
        /// Dispose.
        /// </summary>
        private RETURN_CODE BarUnmap(ref DEVICE_OBJECT_71 pDevice, 
                                     UIntPtr pVa)
        {
            RETURN_CODE ret = ConvertReturnCode(PlxPci_PciBarUnmap(ref pDevice, 
                                                                   ref pVa));
            if (ret == RETURN_CODE.ApiInvalidAddress)
            {
                throw new exHardware("Invalid Address in BarUnMap");
            }
            return ret;
        }
        /// <summary>
        /// Formats 256 bytes starting at A as 16 rows of 16 hex bytes, each row prefixed with its
        /// offset and split in two by a dash. A must point at no fewer than 256 readable bytes,
        /// such as a mapped BAR; nothing here checks that.
        /// </summary>
        unsafe public string DumpRegs(
			UIntPtr A
		)
        {
            byte* pDebDat = (byte*)(void*)A;
            string RetVal = "000: ";

            for (int i = 0; i < 0x100; i++)
            {
                RetVal += pDebDat[i].ToString("X2") + (" ");

                // A dash follows the 8th byte of a row (i = 7, 23, ...); at i = 15 the row ends
                // instead, so no dash is added there.
                if (((i + 1) % 8 == 0) && ((i + 1) % 16 != 0))
                    RetVal += "- ";

                // At a row end a newline is added and, except after the last byte (i = 0xff), the
                // next offset label: i = 15 gives 010 followed by a colon.
                if ((i + 1) % 16 == 0)
                {
                    RetVal += "\n";
                    if (i < 0xff)
                        RetVal += (i + 1).ToString("X3") + ": ";
                }
            }
            return RetVal;
        }
	    
		/// <summary>
		/// Opens board 0, the first device matching the search key.
		/// </summary>
		public ALPLX_71() : this(0)
        {
        }

		/// <summary>
		/// BoardNumber is cast to ushort, so 65536 selects board 0. It indexes all devices matching
		/// the key, not only the ones GetNumberofBoards counts, so the device at that index must
		/// itself pass the ApiIndex and family checks or this throws exPLXNotFound.
		/// </summary>
		unsafe public ALPLX_71(long BoardNumber)
        {
            Device = new DEVICE_OBJECT_71();
            //Initialize arrays within Device struct.
            Device.PciBar = new PLX_PCI_BAR_PROP_71[6];
            Device.PciBarVa = new ulong[6];
            Device.BarMapRef = new sbyte[6];
            Device.Reserved = new uint[8];

            RETURN_CODE ret;
            DEVICE_KEY_71 device = new DEVICE_KEY_71();

            // Every field but VendorId is set to -1 or its all-ones unsigned form, so VendorId is
            // the one specific value the search is given.
            device.IsValidTag = 0xFFFFFFFF;
            device.bus = -1;                 // Bus # (ignore == -1)
            device.slot = -1;                // Slot # (ignore == -1)
            device.function = -1;            // Function # (ignore == -1)
            device.domain = -1;              // Domain # (ignore == -1)
            device.VendorId = (ushort)0x1832;
            device.DeviceId = (ushort)0xFFFF;
            device.SubVendorId = (ushort)0xFFFF;
            device.SubDeviceId = (ushort)0xFFFF;
            device.Revision = -1;            // PCI revision (ignore == -1)
            device.ApiIndex = -1;
            
            device.DeviceNumber = -1;
            device.ApiIndex = -1;

            device.ApiInternal0 = 0xFFFFFFFF;
            device.ApiInternal1 = 0xFFFFFFFF;

            device.ApiMode = -1;
            device.NTPortNum = -1;        // NT port #
            device.PlxChip = 0xFFFF;
            device.PlxFamily = -1;          // PLX Chip family
            device.PlxPort = -1;          // PCI Express port # for Capella
            device.PlxRevision = -1;      // Revision of Plx chip

            ret = Find(ref device, (ushort)BoardNumber);
            if(ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXNotFound();
            }

            // A match whose ApiIndex is 9 is rejected, as is one whose family is not
            // PLX_FAMILY_BRIDGE_P2L (value 2); both throw the same exPLXNotFound as a failed
            // search.
            if (device.ApiIndex == 9)
            {
                throw new exPLXNotFound();
            }
            if (device.PlxFamily != (sbyte)ePLX_CHIP_FAMILY.PLX_FAMILY_BRIDGE_P2L)
            {
                throw new exPLXNotFound();
            }

            // Writes the opened handle straight into Device; from here on Dispose has a handle to
            // close.
            ret = Open(ref device, out Device);
            
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXOpenFailed();
            }

            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXResetFailed();
            }

            // BarVa starts at zero and is reused for both mappings; BAR 3 is mapped first, then
            // BAR 0, and a failure of either throws exPLXBarMapFailed.
            UIntPtr BarVa = UIntPtr.Zero;
            //0 is PLX FIFO
            //2 is Where MEM is
            //3 is control regs
            ret = BarMap(ref Device, (sbyte)3, ref BarVa);
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXBarMapFailed();
            }
            // BAR 3's address becomes _FPGAMMaddr, which BurstOn, BurstOff and Dispose use.
            _FPGAMMaddr = (byte*)(void*)BarVa;

            BarVa = UIntPtr.Zero;
            ret = BarMap(ref Device, (sbyte)0, ref BarVa);
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXBarMapFailed();
            }
            // BAR 0's address becomes _PLXMMaddr.
            _PLXMMaddr = (byte*)(void*)BarVa;

            // The inherited address fields get the same two pointers; Dispose unmaps through the
            // MMaddr pair only.
            _MemoryMapAddress = _FPGAMMaddr;
            _PLXMemoryMapAddress = _PLXMMaddr;

            RETURN_CODE_71 zret;

            // Caches configuration dwords 0 to 20, at byte offsets 0x00 to 0x50 (i = 20 gives 80),
            // from function 0 of the found bus and slot; SoftReset later reads element 0.
            for (int i = 0; i < 21; i++)
            {
                _PciConfigRegs[i] = PlxPci_PciRegisterRead(device.bus, device.slot, 0, (short)(i * 4), &zret);
            }

            // Initial descriptor bits for DmaOpen; SetDMADesc replaces only the low four bits of
            // this value.
            DMADesc = 0x20347;

            return;
		}

		/// <summary>
		/// Unmaps whichever of the two BARs has a non-zero pointer, then closes the handle. The
		/// empty catch means any exception ends the sequence silently, and finalization is
		/// suppressed in either case.
		/// </summary>
		unsafe public void Dispose()
        {
            try
            {
                UIntPtr BarVa;
                BarVa = (UIntPtr)(void*)_FPGAMMaddr;
                if( BarVa != UIntPtr.Zero)
                {
                    BarUnmap(ref Device, BarVa);
                }

                BarVa = (UIntPtr)(void*)_PLXMMaddr;
                if( BarVa != UIntPtr.Zero)
                {
                    BarUnmap(ref Device, BarVa);
                }

                Close(ref Device);
            }
            catch
            {
            }
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~ALPLX_71()
        {
            Dispose();
        }

        /// <summary>
        /// Opens the channel with no properties, reads the driver's current properties, overwrites
        /// only the three Flags9000 bytes from DMADesc and writes them back; the returned code
        /// comes from that last write. For DMADesc 0x20347 the bytes are 0x47, 0x03 and 0x02, and
        /// bits above 23 are dropped.
        /// </summary>
        unsafe public RETURN_CODE DmaOpen(int Channel)
        {
            DMA_CHANNEL_PROP_71 Desc = new DMA_CHANNEL_PROP_71();
            RETURN_CODE_71 Code = PlxPci_DmaChannelOpen(ref Device, 
                                                        (sbyte)Channel, 
                                                        null);
            Code = PlxPci_DmaGetProperties(ref Device, (sbyte) Channel, ref Desc);

            Desc.Flags9000_1 = (byte)(DMADesc & 0xff);
            Desc.Flags9000_2 = (byte)((DMADesc & 0xff00) >> 8);
            Desc.Flags9000_3 = (byte)((DMADesc & 0xff0000) >> 16);
     
            Code = PlxPci_DmaSetProperties(ref Device, (sbyte) Channel, ref Desc);
            return ConvertReturnCode(Code);
        }

		public RETURN_CODE DmaClose(int Channel)
        {
            return ConvertReturnCode(PlxPci_DmaChannelClose(ref Device, 
                                                            (sbyte)Channel));
        }

        /// <summary>
        /// Translated status of the channel; the transfer methods accept only ApiDmaDone, so
        /// ApiDmaInProgress or anything else counts as failure there.
        /// </summary>
        public RETURN_CODE DmaStatus(int Channel)
        {
            return ConvertReturnCode(PlxPci_DmaStatus(ref Device, 
                                                      (sbyte) Channel));
        }

		/// <summary>
		/// ConvertCommand runs first, so an unsupported command throws exIDMA without touching the
		/// channel.
		/// </summary>
		public RETURN_CODE DmaControl(int Channel, eDMA_COMMAND Cmd)
        {
            eDMA_COMMAND_71 Cmd2 = ConvertCommand(Cmd);
            return ConvertReturnCode(PlxPci_DmaControl(ref Device, 
                                                       (sbyte)Channel, Cmd2));
        }

        /// <summary>
        /// Runs one synchronous local-to-PCI transfer of Size bytes into buffer on channel 0.
        /// Closing and reopening the channel first reapplies the current DMADesc bits; the results
        /// of those two calls are not used. Nothing compares Size with buffer.Length, so the caller
        /// must keep Size within the buffer, and a negative Size turns into a huge uint byte count.
        /// </summary>
        unsafe public void DoDMATransferWithSize(byte[] buffer, int Size)
        {
            DmaClose(0);
            DmaOpen(0);

            int PTSize = Size;
            // fixed pins the array so its address cannot move while the native call works through
            // UserVa.
            fixed (byte* pBuffer = buffer)
            {
                DMA_PARAMS_71 DMAParams = new DMA_PARAMS_71();
                DMAParams.ByteCount = (uint)PTSize;
                DMAParams.LocalAddr = 64;
                // The pointer is first cut to 32 bits and then, when pointers are 8 bytes wide,
                // replaced by the full 64-bit value, so a 64-bit process keeps the upper half of
                // the address.
                DMAParams.UserVa = (uint)pBuffer;
                if(sizeof(byte*) == 8)
                    DMAParams.UserVa = (ulong)pBuffer;
                // PLX_DMA_LOC_TO_PCI has the value 1, the same as PLX_DMA_PCI_TO_USER.
                DMAParams.Direction = (byte)ePLX_DMA_DIR.PLX_DMA_LOC_TO_PCI;
                // The timeout passed to the driver is 1000. A failed call aborts and closes the
                // channel and throws; otherwise the outcome is judged afterwards by DmaStatus.
                ulong uTimeout = 1000;

                RETURN_CODE_71 Code = new RETURN_CODE_71();
                Code = PlxPci_DmaTransferUserBuffer(ref Device, 0, &DMAParams, 
                                                    uTimeout);
                if (Code != RETURN_CODE_71.ApiSuccess)
                {
                    DmaControl(0, eDMA_COMMAND.DmaAbort);
                    DmaClose(0);
                    throw new exIDMA(String.Format("DMA Error {0}", ConvertReturnCode(Code)));
                }
            }

            // The status is sampled once, after the native call succeeded, and the channel is
            // closed before the result is examined; any status but ApiDmaDone, such as
            // ApiDmaInProgress, leads to an abort and an exIDMA that names the status.
            RETURN_CODE Code2;
            Code2 = DmaStatus(0);
            DmaClose(0);
            if (Code2 != RETURN_CODE.ApiDmaDone)
            {
                DmaControl(0, eDMA_COMMAND.DmaAbort);
                throw new exIDMA("DMA Error/TimeOut " + Code2);
            }
        }

        /// <summary>
        /// Same steps as the array overload, but buffer is already a raw address, so no fixed block
        /// is used and the caller must keep it valid and unmoved for the whole call. Its final
        /// error message leaves out the status code.
        /// </summary>
        unsafe public void DoDMATransferWithSize(void* buffer, int Size)
        {
            DmaClose(0);
            DmaOpen(0);

            int PTSize = Size;
            {
                DMA_PARAMS_71 DMAParams = new DMA_PARAMS_71();
                DMAParams.ByteCount = (uint)PTSize;
                DMAParams.LocalAddr = 64;
                DMAParams.UserVa = (uint)buffer;
                if(sizeof(byte*) == 8)
                    DMAParams.UserVa = (ulong)buffer;
                DMAParams.Direction = (byte)ePLX_DMA_DIR.PLX_DMA_LOC_TO_PCI;
                ulong uTimeout = 1000;

                RETURN_CODE_71 Code = PlxPci_DmaTransferUserBuffer(ref Device, 0, &DMAParams, uTimeout);
                if (Code != RETURN_CODE_71.ApiSuccess)
                {
                    DmaControl(0, eDMA_COMMAND.DmaAbort);
                    DmaClose(0);
                    throw new exIDMA(String.Format("DMA Error {0}", ConvertReturnCode(Code)));
                }
            }

            RETURN_CODE Code2;
            Code2 = DmaStatus(0);
            DmaClose(0);
            if (Code2 != RETURN_CODE.ApiDmaDone)
            {
                DmaControl(0, eDMA_COMMAND.DmaAbort);
                throw new exIDMA("DMA TimeOut");
            }
        }

        /// <summary>
        /// Requires exactly 0x100 (256) bytes and fills them from 64 EEPROM words; any other length
        /// throws exPLXEEPROM before the device is touched.
        /// </summary>
        public void SerialEepromRead(byte[] buffer)
        {
            if (buffer.Length != 0x100)
            {
                throw new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size."); //$NON-NLS-1$
            }
            SerialRead(buffer, 0x100);
        }

        /// <summary>
        /// Native reset of the opened device; the import returns nothing, so a failure cannot be
        /// seen here.
        /// </summary>
        public void Reset()
        {
            PlxPci_DeviceReset(ref Device);
        }

        /// <summary>
        /// Acts only when the upper 16 bits of cached config dword 0, which in the standard PCI
        /// layout hold the device ID, equal 0x8311; otherwise it does nothing. It writes 3 and then
        /// 0 to register offset 0x44, pausing 250 ms after each, so the call blocks for about half
        /// a second.
        /// </summary>
        public void SoftReset()
        {
            if (((_PciConfigRegs[0] & 0xffff0000) >> 16) == 0x8311)
            {
                PlxPci_PciRegisterWriteFast(ref Device, 0x44, 3);
                Thread.Sleep(250);
                PlxPci_PciRegisterWriteFast(ref Device, 0x44, 0);
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Replaces the low four bits of DMADesc with the low four bits of val and keeps the rest.
        /// With DMADesc 0x20347, val 5 gives 0x20345 and val 0x13 gives 0x20343. The change takes
        /// effect at the next DmaOpen, which each transfer performs.
        /// </summary>
        public void SetDMADesc(int val)
        {
            int tmp = (int)(DMADesc & 0xFFFFFFF0);
            tmp |= (val & 0x0F);
            DMADesc = tmp;
        }
        
        /// <summary>
        /// Same 256-byte rule as the read. The buffer goes out as 64 words, and the first word the
        /// library refuses stops the loop with exPLXEEPROM, leaving earlier words written.
        /// </summary>
        public void SerialEepromWrite(byte[] buffer)
        {
            if (buffer.Length != 0x100)
            {
                throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size."); //$NON-NLS-1$
            }
            SerialWrite(buffer, 0x100);
        }

        /// <summary>
        /// Packs each group of four bytes b0..b3 into one word as b1&lt;&lt;24 | b0&lt;&lt;16 |
        /// b3&lt;&lt;8 | b2 and writes it at the matching byte offset; bytes 0x11, 0x22, 0x33, 0x44
        /// give 0x22114433. size must be a multiple of 4 within pBuff, or the indexing throws.
        /// </summary>
        private void SerialWrite(byte[] pBuff, int size)
        {
            uint tmp;
            
            for (short offset = 0; offset < size;offset += 4)
            {
                tmp = (uint)pBuff[offset] << 16;
                tmp += (uint)pBuff[offset+1] << 24;
                tmp += pBuff[offset+2];
                tmp += (uint)pBuff[offset+3] << 8;
			
                if (PlxPci_EepromWriteByOffset(ref Device, offset, tmp) != RETURN_CODE_71.ApiSuccess)
                {
                    throw new exPLXEEPROM("EEPROM write failed.");
                }
            }
        }

        /// <summary>
        /// Calls Find with DeviceNumber 0, 1, 2, ... until it fails, counting only matches whose
        /// ApiIndex is not 10 and whose family is PLX_FAMILY_BRIDGE_P2L. If indices 0 to 2 succeed
        /// and two of them qualify, the result is 2. Any exception, such as the native library
        /// failing to load, makes the result 0.
        /// </summary>
        public static long GetNumberofBoards()
        {
            long ret = 0;

            try
            {
                RETURN_CODE PLXret = RETURN_CODE.ApiSuccess;
                DEVICE_KEY_71 device;
                int num = 0;
                while (PLXret == RETURN_CODE.ApiSuccess)
                {
                    // The key is rebuilt on every pass because Find overwrites it with the
                    // previous match's fields.
                    device = new DEVICE_KEY_71();

                    device.IsValidTag = 0xFFFFFFFF;
                    device.bus = -1;                // Bus # (ignore == -1)
                    device.slot = -1;               // Slot # (ignore == -1)
                    device.function = -1;           // Function # (ignore == -1)
                    device.domain = -1;             // Domain # (ignore == -1)
                    device.VendorId = (ushort)0x1832;
                    device.DeviceId = (ushort)0xffff;
                    device.SubVendorId = 0xffff;
                    device.SubDeviceId = 0xffff;
                    device.Revision = -1;           // PCI revision (ignore == -1)
                    device.ApiIndex = -1;

                    device.DeviceNumber = -1;
                    device.ApiIndex = -1;

                    device.ApiInternal0 = 0xFFFFFFFF;
                    device.ApiInternal1 = 0xFFFFFFFF;

                    device.ApiMode = -1;
                    device.NTPortNum = -1;			// NT port #
                    device.PlxChip = 0xFFFF;
                    device.PlxFamily = -1;			// PLX Chip family
                    device.PlxPort = -1;			// PCI Express port # for Capella
                    device.PlxRevision = -1;		// Revision of Plx chip
                    device.NTPortType = -1;
                    device.DeviceMode = -1;

                    PLXret = Find(ref device, (ushort)num);
                    if (PLXret == RETURN_CODE.ApiSuccess)
                    {
                        // num counts every match, so the search index advances even past devices
                        // that are not added to ret.
                        num++;
                        if (device.ApiIndex != 10)
                        {
                            if (device.PlxFamily == (sbyte)ePLX_CHIP_FAMILY.PLX_FAMILY_BRIDGE_P2L)
                            {
                                ret++;
                            }
                        }
                    }
                }
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Reads one word per 4-byte offset into tmp and unpacks it in the reverse of SerialWrite's
        /// order: 0x22114433 gives bytes 0x11, 0x22, 0x33, 0x44, so a write followed by a read
        /// returns the same bytes.
        /// </summary>
        unsafe private void SerialRead(byte[] pBuff, int size)
        {
            uint tmp = 0;
            for (short offset = 0; offset < size; offset += 4)
            {
                // tmp's address goes in as a UIntPtr for the library to write the word into.
                PlxPci_EepromReadByOffset(ref Device, offset, (UIntPtr)(void*)(&tmp));
                pBuff[offset] = (byte)((tmp & 0x00ff0000) >> 16);
                pBuff[offset + 1] = (byte)((tmp & 0xff000000) >> 24);
                pBuff[offset + 2] = (byte)((tmp & 0x000000ff));
                pBuff[offset + 3] = (byte)((tmp & 0x0000ff00) >> 8);
            }
        }

		/// <summary>
		/// Clears bit 0 of the byte at offset 0xf9 in the BAR 3 mapping with a read-modify-write,
		/// leaving the other seven bits as they were; BAR 3 must already be mapped by the
		/// constructor.
		/// </summary>
		unsafe public void BurstOff()
		{
			*(byte*)((IntPtr)_FPGAMMaddr + 0xf9) &= 0xfe;
			return;
		}

		/// <summary>
		/// Sets the same bit that BurstOff clears, again leaving the other bits alone.
		/// </summary>
		unsafe public void BurstOn()
		{
			*(byte*)((IntPtr)_FPGAMMaddr + 0xf9) |= 0x1;
			return;
		}

        // Specifies RETURN_CODE enumerations
        private enum RETURN_CODE_71
        {
            /// <summary>
            /// Values start at 512 and each following name is one higher, so ApiFailed is 513 and
            /// ApiDmaDone 536; they must match the native library's numbers, and inserting or
            /// moving a name shifts every later value.
            /// </summary>
            ApiSuccess = 512, //0x00000200
            ApiFailed,
            ApiNullParam,
            ApiUnsupportedFunction,
            ApiNoActiveDriver,
            ApiConfigAccessFailed,
            ApiInvalidDeviceInfo,
            ApiInvalidDriverVersion,
            ApiInvalidOffset,
            ApiInvalidData,                 // Data in which the write failed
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
            ApiLastError                    // Placeholder for last error code
        }

        /// <summary>
        /// These ordinals are compared with the sbyte PlxFamily from a found key, so
        /// PLX_FAMILY_BRIDGE_P2L must stay at position 2.
        /// </summary>
        private enum ePLX_CHIP_FAMILY
        {
            PLX_FAMILY_NONE,
            PLX_FAMILY_UNKNOWN,
            PLX_FAMILY_BRIDGE_P2L,
            PLX_FAMILY_BRIDGE_PCI_P2P,
            PLX_FAMILY_BRIDGE_PCIE_P2P,
            PLX_FAMILY_ALTAIR,
            PLX_FAMILY_ALTAIR_XL,
            PLX_FAMILY_VEGA,
            PLX_FAMILY_VEGA_LITE,
            PLX_FAMILY_DENEB,
            PLX_FAMILY_SIRIUS,
            PLX_FAMILY_CYGNUS,
            PLX_FAMILY_SCOUT,
            PLX_FAMILY_DRACO_1,
            PLX_FAMILY_DRACO_2,
            PLX_FAMILY_MIRA,
            PLX_FAMILY_CAPELLA_1,
            PLX_FAMILY_CAPELLA_2
        }

        /// <summary>
        /// Two naming sets share values: PLX_DMA_PCI_TO_LOC and PLX_DMA_USER_TO_PCI are both 0,
        /// PLX_DMA_LOC_TO_PCI and PLX_DMA_PCI_TO_USER both 1, so the transfers here store 1 in
        /// Direction.
        /// </summary>
        private enum ePLX_DMA_DIR : byte
        {
            PLX_DMA_PCI_TO_LOC = 0,
            PLX_DMA_LOC_TO_PCI,
            PLX_DMA_USER_TO_PCI = 0,
            PLX_DMA_PCI_TO_USER
        }

        /// <summary>
        /// PLX_NT_PORT_VIRTUAL equals PRIMARY (1) and PLX_NT_PORT_LINK equals SECONDARY (2), so
        /// comparing by value cannot tell them apart.
        /// </summary>
        private enum ePLX_NT_PORT_TYPE
        {
            PLX_NT_PORT_NONE = 0,
            PLX_NT_PORT_PRIMARY,
            PLX_NT_PORT_SECONDARY,
            PLX_NT_PORT_VIRTUAL = 1,
            PLX_NT_PORT_LINK,
            PLX_NT_PORT_UNKNOWN = 255
        }

        private enum ePlxApiMethod
        {
            PLX_API_METHOD_DRIVER = 0,
            PLX_API_METHOD_I2C_AARDVARK = 1,
            PLX_API_METHOD_TCP = 2
        }

        /// <summary>
        /// Each value is a single bit, so they combine with |; for example MEM, 32_BIT and
        /// PREFETCHABLE together are 0x29.
        /// </summary>
        private enum ePlxBarFlag
        {
            PLX_BAR_FLAG_MEM = 0x1,
            PLX_BAR_FLAG_IO = 0x2,
            PLX_BAR_FLAG_BELOW_1MB = 0x4,
            PLX_BAR_FLAG_32_BIT = 0x8,
            PLX_BAR_FLAG_64_BIT = 0x10,
            PLX_BAR_FLAG_PREFETCHABLE = 0x20,
            PLX_BAR_FLAG_UPPER_32 = 0x40,
            PLX_BAR_FLAG_PROBED = 0x80
        }

        /// <summary>
        /// Passed to the native DmaControl as its ordinal, 0 to 3.
        /// </summary>
        public enum eDMA_COMMAND_71
        {
            DmaPause,               // Pause DMA operation after block completes
            DmaPauseImmediate,      // Pause immediately
            DmaResume,              // Resume/Start a paused operation
            DmaAbort                // Abort a current operation
        }

        // PCI device key structure
        // This structure is used both to identify and select which PLX device to
        // communicate with when there are multiple devices on a system
        private struct DEVICE_KEY_71
        {
            // TAG must be set to PLX_ID_KEY 
            public UInt32 IsValidTag;       // Will contain the Tag if obtained through calls
            /// <summary>
            /// Field order and widths must match the native struct because it is passed by ref, and
            /// the default sequential layout keeps declaration order. The constructor leaves
            /// NTPortType and DeviceMode at 0, while GetNumberofBoards sets them to -1.
            /// </summary>
            public sbyte domain;                // PCI domain (-1 to ignore)
            public sbyte bus;                   // PCI bus (-1 to ignore)
            public sbyte slot;                  // PCI slot (-1 to ignore)
            public sbyte function;              // PCI Function (-1 to ignore)
            public UInt16 VendorId;         // PCI Vendor ID.  Used in conjunction with DeviceID
            public UInt16 DeviceId;         // PCI Device ID.  Used in conjunction with VendorID
            public UInt16 SubVendorId;      // Subsystem ID
            public UInt16 SubDeviceId;      // Subsystem ID
            public sbyte Revision;              // PCI Chip revision (-1 to ignore)
            public UInt16 PlxChip;          // Plx device ID detected at probe time
            public sbyte PlxRevision;           // Revision of Plx chip
            public sbyte PlxFamily;             // Chip family (eg. Altair, Vega, Sirius, Deneb) if known, else PLX_FAMILY_UNKNOWN
            public sbyte ApiIndex;              // API Only - 0-based index of this device API
            public sbyte DeviceNumber;          // Device # (0-based within switch)
            public sbyte ApiMode;               // Setting to configure API access method
            public sbyte PlxPort;               // Capella - DMA engine index. NT - PCIe port # (0=rev1)

            // The following are only populated on certain PLX devices
            public sbyte NTPortType;            // NT port type (virt/link/prim/sec)
            public sbyte NTPortNum;             // NT Port (link) number for Apps or Management port
            public sbyte DeviceMode;            // Capella device mode
            public UInt32 ApiInternal0;           // Reserved for internal API use only
            public UInt32 ApiInternal1;           // Reserved for internal API use only
                                                // DO NOT USE!
        }

        // PLX device object structure
        // A variable of this structure is used by all PLX API calls to identify a
        // device
        private struct DEVICE_OBJECT_71
        {
            /// <summary>
            /// Embeds a full DEVICE_KEY_71 by value, so any change to the key struct changes this
            /// layout too.
            /// </summary>
            public UInt32 IsValidTag;       // Will hold the tag once device is mapped
            public DEVICE_KEY_71 Key;         // Contains key information of device

            // The following is available only when the driver is installed and active
            public IntPtr hDevice;              // Handle to device from OS
            /// <summary>
            /// ByValArray places SizeConst elements inline in the native struct, which is why the
            /// constructor allocates arrays of exactly 6, and 8 for Reserved.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public PLX_PCI_BAR_PROP_71[] PciBar; // PCI BAR properties
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public ulong[] PciBarVa;             // PCI BAR user-mode mappings
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public sbyte[] BarMapRef;              // Number of references to a mapped BAR
            /// <summary>
            /// Private, but still part of the marshaled layout between BarMapRef and Reserved;
            /// removing it would shift Reserved.
            /// </summary>
            PHYSICAL_MEM_71 CommonBuffer;              // Common buffer properties
						   
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt32[] Reserved;             // Reserved field for internal API use ONLY
            // DO NOT USE!
        }

        // Structure used to configure DMA channel properties
        private struct DMA_CHANNEL_PROP_71
        {
            // 0x8000
            public byte Flags8000_1;	// Bit[0]=EOT Enable, Bit[1]=Terminal Count Enable, Bit[2]=~Interrupt Enable, Bit[3]=Interrupts After TC, Bit[4]=Mode (0=Block, 1=Demand), Bit[5]=Valid Mode
            public byte Flags8000_2;    // Bit[6]=Valid ADDONE (Local ADDR=NC), Bit[7]=Warm Insert CCC
            public byte Flags8000_3;	// Bit[1:0]=SGL End Link Action, Bit[5]=~Write Non-Pci, Bit[6]=Valid ~Write Notify (Local w/o Pci)
            public byte Flags8000_4;	// Bit[0]=EOL Enable, Bit[1]=Terminal Count Enable, Bit[2]=~Interrupt Enable, Bit[3]=Interrupts after TC
            public byte Flags8000_5;	// Bit[7:4]=CRS passthru Wait Count
            public byte DescriptorPoolTime;
            public byte MaxDescriptorFetch;			// PLX_CHIP <= Rev AA
            public ushort ReadReqDelayClocks;			// PLX_CHIP >= Rev AB
            // 0x9000
            public byte Flags9000_1;	// Bit0 = Valid DACX, Bit1=~Valid MSI, Bit2=Valid Local Bus Width
            public byte Flags9000_2;	// Bit0 = Stop Transfer Mode; Bit1= Valid IRQ
            public byte Flags9000_3;	// Bit7 = Descriptor Write:0 = every 4th desc, 1 = every desc
        }

        // Structure used to execute a DMA transfer using a kernel buffer
        private struct DMA_PARAMS_71
        {
            /// <summary>
            /// A new struct starts zeroed and the transfers set only UserVa, LocalAddr, ByteCount
            /// and Direction, so the source, destination, PCI address and Flags stay 0.
            /// </summary>
            public UInt64 UserVa;                // User buffer virtual address
            public UInt64 AddrSource;            // Source of data
            public UInt64 AddrDest;              // Destination address
            public UInt64 PciAddr;               // PCI address
            public UInt32 LocalAddr;             // Local address
            public UInt32 ByteCount;             // Number of bytes to transfer
            public byte Direction;          // Direction of transfer
                                            // (PLX_DMA_PCI_TO_LOC or PLX_DMA_LOC_TO_PCI)
                                            // or for Capella (see PLX_DMA_USER_TO_PCI or
                                            // PLX_DMA_PCI_TO_USER)
            public byte Flags;              // Flags to configure the transfer type
        }

        // Structure to store physical memory properties
        private struct PHYSICAL_MEM_71
        {
            /// <summary>
            /// Embedded by value in DEVICE_OBJECT_71 as CommonBuffer, so its field order is part of
            /// that layout.
            /// </summary>
            public ulong UserAddr;       // User-mode virtual address
            public ulong PhysicalAddr;   // Physical address from/for device
            public ulong CpuPhysical;    // CPU physical RAM address
            public UInt32 Size;                // Size in bytes
        }

        // PCI BAR properties structure
        private struct PLX_PCI_BAR_PROP_71
        {
            /// <summary>
            /// Six of these sit inline in DEVICE_OBJECT_71.PciBar, so their size sets the offset of
            /// every field that follows PciBar.
            /// </summary>
            public ulong BarValue;       // PCI address value extracted from the BAR
            public ulong Physical;       // Physical address of the BAR
            public ulong Size;           // Size of the BAR
            public UInt32 Flags;               // BAR property flags
        }
    }
}
