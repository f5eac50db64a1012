using System;
using System.Runtime.InteropServices;
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.SupportHW
{
    [Serializable]
    public class ALPLX_44 : ALPLX_Base, IPlx, ISizedRegister, IDisposable
    {
        /// <summary>
        /// Set by Open in the constructor and used by every later DLL call.
        /// </summary>
        protected int Handle;

        #region External Calls to PLX.Dll
        // Function Defintions Done For Non Referenced Calls
        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxSdkVersion(char* Major, char* Minor, char* Rev);

        /// <summary>
        /// Every import uses Cdecl. A convention that differs from the DLL's exports unbalances the
        /// stack on return.
        /// </summary>
        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciDeviceFind(ref DEVICE_LOCATION_44 pDevice,
                                                           ref long pRequestLimit);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciDeviceOpen(ref DEVICE_LOCATION_44 pDevice, out int pHandle);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciDeviceClose(int Handle);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PlxPciBoardReset(int Handle);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciBarMap(int Handle, byte BarIndex, out int pVa);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciBarUnmap(int Handle, ref int pVa);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxDmaStatus(int Handle, eDMA_CHANNEL Channel);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxDmaSglChannelClose(int Handle, eDMA_CHANNEL Channel);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe RETURN_CODE PlxDmaSglChannelOpen(int Handle, eDMA_CHANNEL Channel,
                                                                      DMA_CHANNEL_DESC_44* pDesc);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxDmaControl(int Handle, eDMA_CHANNEL Channel, eDMA_COMMAND cmd);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe RETURN_CODE PlxDmaSglTransfer(int Handle, eDMA_CHANNEL Channel,
                                                                   DMA_TRANSFER_ELEMENT_44* pTrans, bool ret);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxSerialEepromPresent(int Handle, RETURN_CODE* ret);

        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe RETURN_CODE PlxSerialEepromReadByOffset(int Handle, short offset, uint* pBuff);

        /// <summary>
        /// The register value is the return value, and the status comes back through pRet.
        /// </summary>
        [DllImport(@"PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxPciConfigRegisterRead(byte bus, byte slot, short offset, RETURN_CODE* pRet);

        /// <summary>
        /// The file name differs only in case. Windows matches DLL names without regard to case, so
        /// this loads the same DLL.
        /// </summary>
        [DllImport(@"PlxAPI44.Dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxSerialEepromWriteByOffset(int Handle, short offset, uint pBuff);

        #endregion

        #region DMA
        /// <summary>
        /// Passed by pointer to PlxDmaSglChannelOpen, so the field order must stay as it is.
        /// </summary>
        private struct DMA_CHANNEL_DESC_44
        {
            public int Value1;
            public int Value2;
            public eDMA_CHANNEL_PRIORITY DmaChannelPriority;
        }

        /// <summary>
        /// Passed by pointer to the DLL, so field order and sizes must stay as they are.
        /// </summary>
        private struct DMA_TRANSFER_ELEMENT_44
        {
            public UInt32 PciAddrLow; // PCI address - low part
            /// <summary>
            /// This takes the 4 bytes between PciAddrLow and PciAddrHigh. Without it every later
            /// field moves and the native side reads the wrong members.
            /// </summary>
            public uint FILLFORUNION; // Added for union dszwW3GAIsP7OoPJkzZFrA==
            public uint PciAddrHigh;  // PCI address - high part  
            public uint LocalAddr;    // Local bus address
            public uint TransferCount;// Transfer count
            public int Flags;         // Transfer flags
        }
        #endregion

        #region Device Locator
        /// <summary>
        /// Bus 0xFF, slot 0xFF and DeviceId -1 are set before Find. SerialNumber must be allocated
        /// with 20 bytes to match SizeConst before marshaling.
        /// </summary>
        private struct DEVICE_LOCATION_44
        {
            public byte BusNumber;
            public byte SlotNumber;
            public Int16 DeviceId;
            public Int16 VendorId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] SerialNumber;
        }
        #endregion

        /// <summary>
        /// Channels 0 to 3 map directly. Any other value, negatives included, becomes channel 0
        /// without an error.
        /// </summary>
        eDMA_CHANNEL ConvertChan(int Channel)
        {
            eDMA_CHANNEL c;
            switch (Channel)
            {
                case 0:
                    c = eDMA_CHANNEL.PrimaryPciChannel0;
                    break;

                case 1:
                    c = eDMA_CHANNEL.PrimaryPciChannel1;
                    break;

                case 2:
                    c = eDMA_CHANNEL.PrimaryPciChannel2;
                    break;

                case 3:
                    c = eDMA_CHANNEL.PrimaryPciChannel3;
                    break;

                default:
                    c = eDMA_CHANNEL.PrimaryPciChannel0;
                    break;
            }
            return (c);
        }

        /// <summary>
        /// The request count is in/out. With a large limit it comes back as the number of boards
        /// found. With a board number it selects that board and fills pDevice.
        /// </summary>
        private static RETURN_CODE Find(ref DEVICE_LOCATION_44 pDevice, ref long pRequestLimit)
        {
            return (PlxPciDeviceFind(ref pDevice, ref pRequestLimit));
        }

        private RETURN_CODE Open(ref DEVICE_LOCATION_44 pDevice, out int pHandle)
        {
            return (PlxPciDeviceOpen(ref pDevice, out pHandle));
        }

        private RETURN_CODE Close(int Handle)
        {
            return (PlxPciDeviceClose(Handle));
        }

        private RETURN_CODE BarMap(int Handle, byte BarIndex, out int pVa)
        {
            return PlxPciBarMap(Handle, BarIndex, out pVa);
        }

        private RETURN_CODE BarUnmap(int Handle, ref int pVa)
        {
            return PlxPciBarUnmap(Handle, ref pVa);
        }

        // This is the constructor
        // The default board number = 0
        public ALPLX_44() : this(0L)
        {
        }

        /// <summary>
        /// Steps run in order: count, select, open, map BAR 3, then BAR 0, read config registers.
        /// Any failure along the way throws.
        /// </summary>
        public unsafe ALPLX_44(long BoardNumber)
        {
            DEVICE_LOCATION_44 dl = new DEVICE_LOCATION_44();

            dl.BusNumber = 0xFF;
            dl.SlotNumber = 0xFF;
            dl.VendorId = 0x1832;
            dl.DeviceId = -1;
            dl.SerialNumber = new byte[20];
            dl.SerialNumber[0] = 0;

            long Mcnt = 80001;
            RETURN_CODE RC;

            RC = Find(ref dl, ref Mcnt);
            if (Mcnt < BoardNumber)
            {
                throw (new ApplicationException("Board Number " + BoardNumber.ToString() + " Not Found."));
            }

            // BoardNumber is passed by ref, so this call can change the local copy. On success dl
            // holds that board's bus and slot, which the config reads below use.
            RC = Find(ref dl, ref BoardNumber);
            if (RC != RETURN_CODE.ApiSuccess)
            {
                throw (new exPLXNotFound());
            }

            RC = Open(ref dl, out Handle);
            if (RC != RETURN_CODE.ApiSuccess)
            {
                throw (new exPLXOpenFailed());
            }

            int Ret;
            RC = BarMap(Handle, 3, out Ret);
            if (RC != RETURN_CODE.ApiSuccess)
            {
                throw (new exPLXBarMapFailed());
            }
            // BarMap returns the address as an int, so the pointer comes from 32 bits.
            _FPGAMMaddr = (byte*)Ret;

            RC = BarMap(Handle, 0, out Ret);
            if (RC != RETURN_CODE.ApiSuccess)
            {
                throw (new exPLXBarMapFailed());
            }
            _PLXMMaddr = (byte*)Ret;

            // The base-class fields hold the same two mappings: BAR 3 as the main map and BAR 0 as
            // the bridge registers.
            _MemoryMapAddress = _FPGAMMaddr;
            _PLXMemoryMapAddress = _PLXMMaddr;

            // Get the PCI Registers
            RETURN_CODE PciRC;
            // Reads 21 dwords at byte offsets 0, 4, ..., 80.
            for (int i = 0; i < 21; i++)
            {
                _PciConfigRegs[i] = PlxPciConfigRegisterRead(dl.BusNumber, dl.SlotNumber, (Int16)(i * 4), &PciRC);
            }

            // Set DMADesc
            DMADesc = 0x60D3;
        }

        /// <summary>
        /// Both BARs are unmapped before Close, because unmapping needs the handle still open.
        /// Exceptions are swallowed, so Dispose never throws.
        /// </summary>
        public unsafe void Dispose()
        {
            int VMapadr;
            try
            {
                /* It is very important the the BarUnmap is performed against a valid
                 * memory mapped register. Otherwise the PLX DLL does unpredictable things
                 */
                // A map that the constructor never made, or that is already unmapped, is null
                // and left alone.
                if (_FPGAMMaddr != null)
                {
                    VMapadr = (int)_FPGAMMaddr;
                    BarUnmap(Handle, ref VMapadr);
                    _FPGAMMaddr = null;
                }

                if (_PLXMMaddr != null)
                {
                    VMapadr = (int)_PLXMMaddr;
                    BarUnmap(Handle, ref VMapadr);
                    _PLXMMaddr = null;
                }

                Close(Handle);
            }
            catch
            {
            }

            // This also runs when the finalizer calls Dispose. After an explicit Dispose the
            // finalizer does not run again.
            GC.SuppressFinalize(this);
        }

        ~ALPLX_44()
        {
            Dispose();
        }

        /// <summary>
        /// Each char starts as '0', so a field the SDK does not write stays '0'.
        /// </summary>
        public static unsafe void Version(out char Major, out char Minor, out char Rev)
        {
            char major = (char)0x30;
            char minor = (char)0x30;
            char rev = (char)0x30;
            PlxSdkVersion(&major, &minor, &rev);
            Major = major;
            Minor = minor;
            Rev = rev;
        }

        /// <summary>
        /// Returns the count that Find leaves in mcnt. The return code is ignored, and any
        /// exception, such as the DLL failing to load, gives 0.
        /// </summary>
        public static long GetNumberofBoards()
        {
            long mcnt = 0;

            try
            {

                DEVICE_LOCATION_44 dl = new DEVICE_LOCATION_44();

                dl.BusNumber = 0xFF;
                dl.SlotNumber = 0xFF;
                dl.VendorId = 0x1832;
                dl.DeviceId = -1;
                dl.SerialNumber = new byte[20];
                dl.SerialNumber[0] = 0;


                mcnt = 80001;

                Find(ref dl, ref mcnt);
            }
            catch
            {
                mcnt = 0;
            }

            return (mcnt);
        }

        // This function is used to access the SerialEEPROM
        public void SerialEepromRead(byte[] buffer)
        {
            // The EEPROM is always handled as exactly 256 bytes.
            if (buffer.Length != 256)
            {
                throw (new exPLXEEPROM("buffer Passed to SerialEepromRead is not the correct size."));
            }
            SerialRead(buffer, 256);
        }

        /// <summary>
        /// Reads 64 dwords at byte offsets 0, 4, ..., 252 and reorders each one. For example, Read
        /// = 0xAABBCCDD fills the buffer with BB, AA, DD, CC.
        /// </summary>
        unsafe private void SerialRead(byte[] pBuff, int size)
        {
            uint Read;
            for (Int16 i = 0; i < size; i += 4)
            {
                PlxSerialEepromReadByOffset(Handle, i, &Read);
                // Rearrange the chars to fix weird byte order from API function
                pBuff[i] = (byte)((Read & 0x00ff0000) >> 16);
                pBuff[i + 1] = (byte)((Read & 0xff000000) >> 24);
                pBuff[i + 2] = (byte)((Read & 0x000000ff));
                pBuff[i + 3] = (byte)((Read & 0x0000ff00) >> 8);
                // End of data
            }
        }

        public RETURN_CODE DmaStatus(int Channel)
        {
            eDMA_CHANNEL Chan;

            Chan = ConvertChan(Channel);

            return (PlxDmaStatus(Handle, Chan));
        }

        public unsafe RETURN_CODE DmaOpen(Int32 Channel)
        {
            eDMA_CHANNEL Chan = ConvertChan(Channel);

            DMA_CHANNEL_DESC_44 ChannelDesc;
            // DMADesc is read only here, so a SetDMADesc call takes effect at the next open of a
            // channel.
            ChannelDesc.Value1 = (int)DMADesc;
            ChannelDesc.Value2 = 0;
            ChannelDesc.DmaChannelPriority = eDMA_CHANNEL_PRIORITY.Rotational;

            return (PlxDmaSglChannelOpen(Handle, Chan, &ChannelDesc));
        }

        public RETURN_CODE DmaClose(Int32 Channel)
        {
            eDMA_CHANNEL Chan = ConvertChan(Channel);

            return (PlxDmaSglChannelClose(Handle, Chan));
        }

        public RETURN_CODE DmaControl(Int32 Channel, eDMA_COMMAND Cmd)
        {
            eDMA_CHANNEL Chan = ConvertChan(Channel);

            return (PlxDmaControl(Handle, Chan, Cmd));
        }

        /// <summary>
        /// This hides the base method with new. A call through an ALPLX_Base reference reaches the
        /// base version, not this one.
        /// </summary>
        public new void Reset()
        {
            PlxPciBoardReset(Handle);
        }

        /// <summary>
        /// Does nothing for this board. Like Reset, it is hidden, not overridden.
        /// </summary>
        public new void SoftReset()
        {
        }

        /// <summary>
        /// Use this function to configure where the dma will go.
        /// Most importantly, this function will allow you to toggle
        /// the burst mode on or off.  This is the group mode setting.
        /// For setting the device manually, use the BurstOn() and 
        /// BurstOff() functions, which send PIO in the case of 44
        /// boards.
        /// </summary>
        /// <param name="val">
        /// The val is the number that can be OR'ed.
        /// Available attributes:
        /// Local Write Width\Local Ready
        /// Local Bus Width
        /// Local Address +Ready Input Enabled.
        /// x8/x16/x32 Local Data Bus Width
        /// Non-Burst Reads and Writes
        /// Chain Address
        /// Local Direction
        /// Closed (it is set in the lower 4 bits)
        /// Disable Memory Mapped Registers.
        /// </param>
        public void SetDMADesc(int val)
        {
            // Only the low 4 bits of val are used, and every other bit of DMADesc is kept. For
            // example, 0x60D3 with val 0x5 gives 0x60D5.
            int param = (int)DMADesc;
            param &= ~0x000f;
            param |= (val & 0x000f);
            DMADesc = param;
        }

        /// <summary>
        /// This function starts a DMA run. It uses 4 functions to do so.
        /// They are:
        /// 	DmaClose()
        /// 	DmaOpen()
        /// 	DmaTransfer()
        /// 	and DmaStatus()
        /// 
        /// This function will handle the DMA properly.
        /// It takes a pointer, and gets the address.
        /// This function is much more flexible because it 
        /// allows you to specify the number of bytes to
        /// transfer.  It is not the older version that would
        /// transfer 131k.
        /// </summary>
        /// <param name="buffer">A pointer to the buffer to send down</param>
        /// <param name="Size">
        /// The number of bytes to "DMA"
        /// For non illegal bytes, use 128, 256, 384, 512, 640, 768, 896, 1024 and so on.
        /// </param>
        public unsafe void DoDMATransferWithSize(byte[] buffer, Int32 Size)
        {
            // The channel is closed and opened again, so every transfer opens it with the current
            // DMADesc.
            DmaClose(0);
            DmaOpen(0);

            Int32 sz = Size;

            // The buffer stays pinned only inside this block. Only its address is stored in 32
            // bits, and PciAddrHigh stays 0.
            fixed (byte* pointer = buffer)
            {
                DMA_TRANSFER_ELEMENT_44 Transfer;
                Transfer = new DMA_TRANSFER_ELEMENT_44();
                Transfer.TransferCount = (uint)sz;
                Transfer.LocalAddr = 0x40;
                Transfer.PciAddrLow = (uint)pointer;
                Transfer.Flags = 2;
                eDMA_CHANNEL Chan = ConvertChan(0);

                PlxDmaSglTransfer(Handle, Chan, &Transfer, false);
            }

            // The status is read once, with no waiting. Any result but ApiDmaDone closes channel
            // 0, aborts it and throws.
            RETURN_CODE RC = DmaStatus(0);
            DmaClose(0);
            if (RC != RETURN_CODE.ApiDmaDone)
            {
                DmaControl(0, eDMA_COMMAND.DmaAbort);
                throw (new exIDMA("DMA TimeOut"));
            }
        }

        /// <summary>
        /// This function starts a DMA run. It uses 4 functions to do so.
        /// They are:
        /// 	DmaClose()
        /// 	DmaOpen()
        /// 	DmaTransfer()
        /// 	and DmaStatus()
        /// 
        /// This function will handle the DMA properly.
        /// It takes a pointer, and gets the address.
        /// This function is much more flexible because it 
        /// allows you to specify the number of bytes to
        /// transfer.  It is not the older version that would
        /// transfer 131k.
        /// </summary>
        /// <param name="buffer">A pointer to the buffer to send down</param>
        /// <param name="Size">
        /// The number of bytes to "DMA"
        /// For non illegal bytes, use 128, 256, 384, 512, 640, 768, 896, 1024 and so on.
        /// </param>
        public unsafe void DoDMATransferWithSize(void* buffer, int Size)
        {
            // Nothing is pinned here. The caller must keep the memory fixed and valid until the
            // method returns.
            DmaClose(0);
            DmaOpen(0);

            Int32 sz = Size;

            {
                DMA_TRANSFER_ELEMENT_44 Transfer;
                Transfer = new DMA_TRANSFER_ELEMENT_44();
                Transfer.TransferCount = (uint)sz;
                Transfer.LocalAddr = 0x40;
                Transfer.PciAddrLow = (uint)buffer;
                Transfer.Flags = 2;
                eDMA_CHANNEL Chan = ConvertChan(0);

                PlxDmaSglTransfer(Handle, Chan, &Transfer, false);
            }

            RETURN_CODE RC = DmaStatus(0);
            DmaClose(0);
            if (RC != RETURN_CODE.ApiDmaDone)
            {
                DmaControl(0, eDMA_COMMAND.DmaAbort);
                throw (new exIDMA("DMA TimeOut"));
            }
        }

        /// <summary>
        /// This is the inverse of SerialRead. The bytes BB, AA, DD, CC become 0xAABBCCDD, so a
        /// buffer read and then written back gives the same EEPROM words.
        /// </summary>
        private void SerialWrite(byte[] pBuff, int size)
        {
            uint Read;
            for (Int16 i = 0; i < size; i += 4)
            {
                Read = (UInt32)((pBuff[i]) << 16);
                Read += (UInt32)(pBuff[i + 1]) << 24;
                Read += (UInt32)(pBuff[i + 2]);
                Read += (UInt32)((pBuff[i + 3]) << 8);
                if (PlxSerialEepromWriteByOffset(Handle, i, Read) != RETURN_CODE.ApiSuccess)
                {
                    throw new exPLXEEPROM("EEPROM write failed.");
                }
            }
        }

        public void SerialEepromWrite(byte[] buffer)
        {
            if (buffer.Length != 256)
            {
                throw (new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size."));
            }
            SerialWrite(buffer, 256);
        }

        /// <summary>
        /// Read-modify-write of the byte at 0xF9 in the BAR 3 mapping. Only bit 0 changes, and it
        /// needs the constructor's mapping.
        /// </summary>
        public unsafe void BurstOff()
        {
            *(_FPGAMMaddr + 0xF9) &= unchecked((byte)~0x01);
        }

        public unsafe void BurstOn()
        {
            *(_FPGAMMaddr + 0xF9) |= (byte)0x01;
        }
    }
}
