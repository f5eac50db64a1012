/*
 * Wraps one PLX PCI board reached through PlxApi44.dll. The constructor locates a board by index
 * with PlxPciDeviceFind, opens it and stores the native handle in Handle, which every later call
 * passes back to the library. The board count comes from the same find call. EEPROM contents move
 * as 256-byte buffers packed into 32-bit words, and a bit in BAR 0 can be pulsed through a
 * temporary mapping. Dispose, or the finalizer if Dispose was never called, closes the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace nsNorriRix.nsHardware.SupportHW
{
    [Serializable()]
    public class GenericALPLX_44 : IGenericALPLX, IDisposable
    {
        // PLX Device Location
        protected int Handle;

        /// <summary>
        /// Sequential layout keeps the fields in declared order for the native call. SerialNumber
        /// is marshaled as an inline 20-byte array, so both callers allocate exactly 20 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_LOCATION_44
        {
            // PCI bus number
            public byte BusNumber;
            // PCI slot number
            public byte SlotNumber;
            // Device Id
            public short DeviceId;
            // Vendor Id
            public short VendorId;

            // Device serial number
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] SerialNumber;
        }

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciDeviceFind(ref DEVICE_LOCATION_44 pDevice, ref long pRequestLimit);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciDeviceOpen(ref DEVICE_LOCATION_44 pDevice, out int pHandle);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciDeviceClose(int Handle);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciBarMap(int Handle, byte BarIndex, out int pVa);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxPciBarUnmap(int Handle, ref int pVa);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PlxPciBoardReset(int Handle);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxSerialEepromPresent(int Handle, RETURN_CODE* ret);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe RETURN_CODE PlxSerialEepromReadByOffset(int Handle, Int16 offset, uint* pBuff);

        [DllImport("PlxApi44.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int PlxPciConfigRegisterRead(byte bus, byte slot, Int16 offset, RETURN_CODE *pRet);

        [DllImport("PlxAPI44.Dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern RETURN_CODE PlxSerialEepromWriteByOffset(int Handle, Int16 offset, uint pBuff);

        /// <summary>
        /// Find, Open, Close, BarMap and BarUnmap forward their arguments and return the native
        /// RETURN_CODE unchanged, so checking that code is left to the callers.
        /// </summary>
        private static RETURN_CODE Find(ref DEVICE_LOCATION_44 pDevice, ref long pRequestLimit)
        {
            RETURN_CODE ret;
            ret = PlxPciDeviceFind(ref pDevice, ref pRequestLimit);
            return ret;
        }

        private RETURN_CODE Open(ref DEVICE_LOCATION_44 pDevice, out int pHandle)
        {
            RETURN_CODE ret;
            ret = PlxPciDeviceOpen(ref pDevice, out pHandle);
            return ret;
        }

 

        private RETURN_CODE Close(int Handle)
        {
            RETURN_CODE ret;
            ret = PlxPciDeviceClose(Handle);
            return ret;
        }

        private RETURN_CODE BarMap(int Handle, byte BarIndex, out int pVa)
        {
            RETURN_CODE ret;
            ret = PlxPciBarMap(Handle, BarIndex, out pVa);
            return ret;
        }
 
 
        private RETURN_CODE BarUnmap(int Handle, ref int pVa)
        {
            RETURN_CODE ret;
            ret = PlxPciBarUnmap(Handle, ref pVa);
            return ret;
        }

        /// <summary>
        /// Selects board 0 by default.
        /// </summary>
        public GenericALPLX_44()
            : this(0)
        {
        }

        public GenericALPLX_44(long BoardNumber)
        {
            // The location starts with every numeric field at all-ones and an empty serial number,
            // the same search that GetNumberofBoards builds. Because it is passed by ref, it is
            // also what Open receives after the second Find.
            DEVICE_LOCATION_44 pLocation;
            pLocation = new DEVICE_LOCATION_44();
            pLocation.BusNumber = 0xFF;
            pLocation.SlotNumber = 0xFF;
            pLocation.VendorId = -1;
            pLocation.DeviceId = -1;
            pLocation.SerialNumber = new byte[20];
            pLocation.SerialNumber[0] = 0x00;
            long RequestLimit = 80001;
            RETURN_CODE ret = new RETURN_CODE();
           
            // After this call RequestLimit is read back as the number of boards found, so a
            // BoardNumber above that count is rejected before any board is selected.
            ret = Find(ref pLocation, ref RequestLimit);
            if (RequestLimit < BoardNumber)
            {
                throw new ApplicationException("Board Number " + BoardNumber.ToString() + " Not Found.");
            }

            // The requested index now goes through the same by-ref parameter, and pLocation then
            // holds the location that Open uses.
            ret = Find(ref pLocation, ref BoardNumber);
            if (ret != RETURN_CODE.ApiSuccess)  //note the off by one thing. Its because we start at board 1 rather than 0
            {
                throw new exPLXNotFound();
            }

            // On success Handle holds the native handle used by every later call.
            ret = Open(ref pLocation, out Handle);
            if (ret != RETURN_CODE.ApiSuccess)
            {
                throw new exPLXOpenFailed();
            }
            if (ret != RETURN_CODE.ApiSuccess) throw new exPLXResetFailed();
        }

        /// <summary>
        /// Close errors, including exceptions from the native call, are swallowed so that
        /// SuppressFinalize is always reached and the finalizer does not run this path a second
        /// time.
        /// </summary>
        public void Dispose()
        {
            try 
	        {
		        this.Close(Handle); 
	        }
	        catch
	        {
	        }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and closes the handle through the same path.
        /// </summary>
        ~GenericALPLX_44()
        {
            Dispose();
        }

        /// <summary>
        /// Returns the value that Find leaves in the by-ref limit as the board count. The return
        /// code is not checked, and any exception, such as a failure to load PlxApi44.dll, yields
        /// 0.
        /// </summary>
        public static long GetNumberofBoards()
        {
            long Boards = 0;
            try
            {
                RETURN_CODE ret;
                DEVICE_LOCATION_44 pLocation = new DEVICE_LOCATION_44();
                pLocation.BusNumber = 0xFF;
                pLocation.SlotNumber = 0xFF;
                pLocation.VendorId = -1;
                pLocation.DeviceId = -1;
                pLocation.SerialNumber = new byte[20];
                pLocation.SerialNumber[0] = 0x00;
                Boards = 80001;
                ret = Find(ref pLocation, ref Boards);
            }
            catch
            {
                Boards = 0;
            }
            return Boards;       
        }

        /// <summary>
        /// Reads size bytes as consecutive 32-bit EEPROM words at byte offsets 0, 4, 8 and so on,
        /// so size must be a multiple of 4 and no larger than pBuff.
        /// </summary>
        private unsafe void SerialRead(byte[] pBuff, int size)
        {
            uint Buffer;
            {
                for (Int16 i = 0; i < size; i += 4)
                {
                    if (PlxSerialEepromReadByOffset(Handle, i, &Buffer) != RETURN_CODE.ApiSuccess)
                        throw new exPLXEEPROM("EEPROM read failed in SerialRead.");
                    // Each word is split upper half first, and each half low byte first: a word
                    // 0xAABBCCDD is stored as BB, AA, DD, CC.
                    pBuff[i] = (byte)((Buffer & 0x00FF0000) >> 16);
                    pBuff[i + 1] = (byte)((Buffer & 0xFF000000) >> 24);
                    pBuff[i + 2] = (byte)((Buffer & 0x000000FF));
                    pBuff[i + 3] = (byte)((Buffer & 0x0000FF00) >> 8);
                }
            }
        }

        /// <summary>
        /// Inverse of SerialRead: the bytes BB, AA, DD, CC rebuild the word 0xAABBCCDD before it is
        /// written at offset i.
        /// </summary>
        private void SerialWrite(byte[] pBuff, int size)
        {
            {
                uint Buffer;
                for (Int16 i = 0; i < size; i += 4)
                {
                    Buffer = (uint)(pBuff[i]) << 16;
                    Buffer += ((uint)pBuff[i + 1] << 24);
                    Buffer += pBuff[i + 2];
                    Buffer += ((uint)pBuff[i + 3] << 8);                          
                    if (PlxSerialEepromWriteByOffset(Handle, i, Buffer) != RETURN_CODE.ApiSuccess)
                        throw new exPLXEEPROM("EEPROM write failed in SerialWrite.");
                }
            }
        }

        /// <summary>
        /// Accepts exactly 256 bytes, read as 64 words; any other length throws before the EEPROM
        /// is touched.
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
        /// Same 256-byte rule as SerialEepromRead, checked before anything is written.
        /// </summary>
        public void SerialEepromWrite(byte[] buffer)
        {
            if (buffer.Length != 256)
            {
                throw new exPLXEEPROM("buffer Passed to SerialEepromWrite is not the correct size.");
            }
            SerialWrite(buffer, 256);
        }

        /// <summary>
        /// The native reset returns nothing, so a failure is not reported here.
        /// </summary>
        public void Reset()
        {
            PlxPciBoardReset(Handle);
        }

        /// <summary>
        /// Maps BAR 0 to a virtual address held in an int, pulses one bit in the mapped space and
        /// then unmaps it.
        /// </summary>
        public unsafe void ReloadConfigRegisters()
        {
            int VA;
            RETURN_CODE ret = BarMap(Handle, 0, out VA);
            if (ret != RETURN_CODE.ApiSuccess) throw new exPLXBarMapFailed();
            {
                byte* ptr = (byte*)VA;
                    
                // The byte at offset 0x6F gets bit 0x20 set and is then written back with its
                // original value, so the bit returns to its earlier state and the other bits stay
                // unchanged.
                byte dword = ptr[0x6e + 1];
                ptr[0x6e + 1] = (byte)(dword | 0x20);
                ptr[0x6e + 1] = dword;
 
                VA = (int)ptr;
                // The unmap result is not checked.
                BarUnmap(Handle, ref VA);
            }
        }
    }
}
