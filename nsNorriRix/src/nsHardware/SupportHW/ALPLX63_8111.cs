using System;

using System.Runtime.InteropServices;
using System.Threading;


namespace nsNorriRix {
	namespace nsHardware {
		namespace SupportHW {
			/// <summary>
			/// ALPLX63_8111 manages communication with the ALPLX63_8111 chip
			/// </summary>
			public class ALPLX63_8111 : ISIP, IDisposable {
				/// <summary>
				/// DEVICE_KEY_63 is a native call used to find the device on the bus
				/// </summary>
				struct DEVICE_KEY_63 {
					/// <summary>
					/// Field order and widths mirror the native key that PlxApi631.dll reads and
					/// writes through ref. Reordering, adding or resizing a field shifts every
					/// later field the driver sees.
					/// </summary>
					public UInt32 IsValidTag;       // This must be set to PLX_KEY_VALID_TAG - Set to 0xFFFFFFFF, works in example
					public SByte bus;               // PCI bus number PLX device was found on
					public SByte slot;              // Physical slot device was found on
					public SByte function;          // PCI function (for mult-function devices)
					public UInt16 VendorId;         // PLX vendor ID - Set to PLX_PCI_VENDOR_ID (0x10B5)
					public UInt16 DeviceId;         // PLX device ID	- Set to PCI Device ID
					public UInt16 SubVendorId;      // PCI sub vendor ID - Set to -1 (wildcard) - Leave -1
					public UInt16 SubDeviceId;      // PCI sub device ID - Set to -1 (wildcard) - Leave -1
					public SByte Revision;          // PLX chip revision - Seems to be zero for all eval cards built - Set to -1 (wildcard) - Leave -1

					// Chip Type is a value that SDK can get from the chip itself, but
					// it does not say what it is universally as opposed revision which stays constant
					// This value is 0 for our board
					public UInt16 PlxChip;          // PLX chip type
					public SByte PlxRevision;       // PLX chip revision - Set to -1  - Leave -1

					// These are values we call different instances a particular chip -
					// we can have two 9080s on one board with same device and revision, so we set this value
					// to differentiate the two instances.
					public SByte ApiIndex;          // Device instance for identical chips - Set to zero (first) - both should work - Leave -1 - wildcard
					public SByte DeviceNumber;      // Device instance for identical chips - Set to zero (first) - both should work - - Leave -1 - wildcard
					
					// These are other values that the SDK upper layer might use to communicate with the driver.
					// For us it is always set to 0 for PCI.
					public SByte ApiMode;           // API Access mode - Set to zero (PLX_API_METHOD_DRIVER) for our purposes
					
					// These values are used only in HPNT mode with the 8600 series chips, specific to that chip
					public SByte PlxPort;           // PLX port number (default = -1), HPNT mode only - Not used
					public SByte NTPortType;        // NT Port type, HPNT mode only - Not Used
					public SByte NTPortNum;         // NT Port number, HPNT mode only - Not Used

					// These are used internally by the API to keep track of which method the driver opened the device
					public UInt32 ApiInternal0;     // Used internally by API - Set to zero
					public UInt32 ApiInternal1;     // Used internally by API - Set to zero
					
				};

				/// <summary>
				/// PLX_PCI_BAR_PROP_63 is a native call structure used to load info about the BARs in the chip
				/// </summary>
				struct PLX_PCI_BAR_PROP_63 {
					public UInt32 BarValue;                     // PCI BAR - full 32-bit value read back for programming and such
					public UInt64 Physical;                     // PCI BAR - physical address value - Processed from original read back values from address, size, etc.
					public UInt64 Size;                         // PCI BAR - bytes mapped by the BAR (e.g. 0x20 is 32 bytes) - Processed from original read back values from address, size, etc.
					public SByte BITS;                          // Number of address bits implemented physically within the chip - Byte return read back quite often
				};

				/// <summary>
				/// PHYSICAL_MEM_63 is a native call structure used to hold Kernel memory space allocations
				/// IE - These are non-Paged physical memory buffers
				/// If more than one buffer is required, then the user of the API should allocate
				/// these manually themselves.
				/// </summary>
				struct PHYSICAL_MEM_63                          // physical memory (kernel space) allocation
				{
					public UInt64 UserAddr;                     // user virtual address of the physically contiguous buffer
					public UInt64 PhysicalAddr;                 // Physical address of the physically contiguous buffer
					public UInt64 CpuPhysical;                  // CPU physical address of the buffer
					public UInt32 Size;                         // size of the allocated buffer
				};

				/// <summary>
				/// Passed by ref to the native calls, so its layout must match the native device
				/// object exactly, fixed-length arrays included.
				/// </summary>
				struct DEVICE_OBJECT_63										// driver device object
				{
					public UInt32 IsValidTag;                               // is this a valid key?
					public DEVICE_KEY_63 Key;                               // device key
					public IntPtr hDevice;                                  // the driver's device handle
					/// <summary>
					/// SizeConst fixes each marshaled array length. The constructor allocates
					/// arrays of the same lengths (6, 6, 6 and 8), since a shorter array cannot be
					/// marshaled into these slots.
					/// </summary>
					[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
					public PLX_PCI_BAR_PROP_63[] PciBar;						// information of the PCI BAR properties
					[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
					public UInt64[] PciBarVa;                               // the virtual addresses of the mapped PCI BARs
					[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
					public SByte[] BarMapRef;                               // the reference count of mapped PCI BARs
					/// <summary>
					/// This field is not public but is still marshaled as part of the layout.
					/// Removing it would shift Reserved.
					/// </summary>
					PHYSICAL_MEM_63 CommonBuffer;                           // OS-level Enabled Ext DMA common buffer
					[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
					public UInt32[] Reserved;                               // reserved for future use
				};

				/// <summary>
				/// RETURN_CODE_63 is a native call return type
				/// </summary>
				enum RETURN_CODE_63
				{
					/// <summary>
					/// Codes count up from 0x200 in declaration order (ApiFailed is 0x201,
					/// ApiNullParam 0x202). Members must keep the native order, because inserting
					/// one renumbers all that follow.
					/// </summary>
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
					ApiLastError
				};

				enum ePlxApiMethod
				{
					PLX_API_METHOD_DRIVER = 0,
					PLX_API_METHOD_I2C_AARDVARK = 1,
				};

				/// <summary>
				/// The exports use the C calling convention. Declaring them any other way leaves
				/// the stack unbalanced after each call.
				/// </summary>
				[DllImport("PlxApi631.dll", CallingConvention=CallingConvention.Cdecl)]
				static extern RETURN_CODE_63 PlxPci_DeviceFind(ref DEVICE_KEY_63 pDevice,SByte DeviceNumber);

				[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
				static extern RETURN_CODE_63 PlxPci_DeviceOpen(ref DEVICE_KEY_63 pDevice, out DEVICE_OBJECT_63 pHandle);

				[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
				static extern RETURN_CODE_63 PlxPci_DeviceClose(ref DEVICE_OBJECT_63 pDevice);

				[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
				static extern RETURN_CODE_63 PlxPci_PciRegisterWriteFast(ref DEVICE_OBJECT_63 pDevice, Int16 offset, Int32 value);

				/// <summary>
				/// The register value is the return value, and the status comes back through pRet,
				/// which needs an unsafe pointer to a local.
				/// </summary>
				[DllImport("PlxApi631.dll", CallingConvention = CallingConvention.Cdecl)]
				unsafe static extern Int32 PlxPci_PciRegisterReadFast(ref DEVICE_OBJECT_63 pDevice, Int16 offset, RETURN_CODE_63* pRet);

				private static RETURN_CODE ConvertReturnCode(RETURN_CODE_63 ret) {
					// Right now just copy enums over - but we don't want to publish things from PLX API
					// This is mostly here to help if cross-platfor stuff is used and they start changing sizes of enum memebers
					RETURN_CODE r = (RETURN_CODE)ret;

					// Every branch, including default, assigns r, so the cast above never decides
					// the result. Scatter-gather page errors and any value not listed come back as
					// ApiFailed.
					switch (ret) {
						case RETURN_CODE_63.ApiConfigAccessFailed:
							r = RETURN_CODE.ApiConfigAccessFailed;
							break;
						case RETURN_CODE_63.ApiDmaChannelInvalid:
							r = RETURN_CODE.ApiDmaChannelInvalid;
							break;
						case RETURN_CODE_63.ApiDmaChannelUnavailable:
							r = RETURN_CODE.ApiDmaChannelUnavailable;
							break;
						case RETURN_CODE_63.ApiDmaCommandInvalid:
							r = RETURN_CODE.ApiDmaChannelInvalid;
							break;
						case RETURN_CODE_63.ApiDmaDone:
							r = RETURN_CODE.ApiDmaDone;
							break;
						case RETURN_CODE_63.ApiDmaInProgress:
							r = RETURN_CODE.ApiDmaInProgress;
							break;
						case RETURN_CODE_63.ApiDmaInvalidChannelPriority:
							r = RETURN_CODE.ApiDmaInvalidChannelPriority;
							break;
						case RETURN_CODE_63.ApiDmaPaused:
							r = RETURN_CODE.ApiDmaPaused;
							break;
						case RETURN_CODE_63.ApiDmaSglPagesGetError:
							r = RETURN_CODE.ApiFailed;
							break;
						case RETURN_CODE_63.ApiDmaSglPagesLockError:
							r = RETURN_CODE.ApiFailed;
							break;
						case RETURN_CODE_63.ApiFailed:
							r = RETURN_CODE.ApiFailed;
							break;
						case RETURN_CODE_63.ApiHSNotSupported:
							r = RETURN_CODE.ApiHSNotSupported;
							break;
						case RETURN_CODE_63.ApiInsufficientResources:
							r = RETURN_CODE.ApiInsufficientResources;
							break;
						case RETURN_CODE_63.ApiInvalidAccessType:
							r = RETURN_CODE.ApiInvalidAccessType;
							break;
						case RETURN_CODE_63.ApiInvalidAddress:
							r = RETURN_CODE.ApiInvalidAddress;
							break;
						case RETURN_CODE_63.ApiInvalidBusIndex:
							r = RETURN_CODE.ApiInvalidBusIndex;
							break;
						case RETURN_CODE_63.ApiInvalidData:
							r = RETURN_CODE.ApiInvalidData;
							break;
						case RETURN_CODE_63.ApiInvalidDeviceInfo:
							r = RETURN_CODE.ApiInvalidDeviceInfo;
							break;
						case RETURN_CODE_63.ApiInvalidDriverVersion:
							r = RETURN_CODE.ApiInvalidDriverVersion;
							break;
						case RETURN_CODE_63.ApiInvalidHandle:
							r = RETURN_CODE.ApiInvalidHandle;
							break;
						case RETURN_CODE_63.ApiInvalidIndex:
							r = RETURN_CODE.ApiInvalidIndex;
							break;
						case RETURN_CODE_63.ApiInvalidIopSpace:
							r = RETURN_CODE.ApiInvalidIopSpace;
							break;
						case RETURN_CODE_63.ApiInvalidOffset:
							r = RETURN_CODE.ApiInvalidOffset;
							break;
						case RETURN_CODE_63.ApiInvalidPciSpace:
							r = RETURN_CODE.ApiInvalidPciSpace;
							break;
						case RETURN_CODE_63.ApiInvalidPowerState:
							r = RETURN_CODE.ApiInvalidPowerState;
							break;
						case RETURN_CODE_63.ApiInvalidSize:
							r = RETURN_CODE.ApiInvalidSize;
							break;
						case RETURN_CODE_63.ApiLastError:
							r = RETURN_CODE.ApiLastError;
							break;
						case RETURN_CODE_63.ApiMuFifoEmpty:
							r = RETURN_CODE.ApiMuFifoEmpty;
							break;
						case RETURN_CODE_63.ApiMuFifoFull:
							r = RETURN_CODE.ApiMuFifoFull;
							break;
						case RETURN_CODE_63.ApiNoActiveDriver:
							r = RETURN_CODE.ApiNoActiveDriver;
							break;
						case RETURN_CODE_63.ApiNullParam:
							r = RETURN_CODE.ApiNullParam;
							break;
						case RETURN_CODE_63.ApiPowerDown:
							r = RETURN_CODE.ApiPowerDown;
							break;
						case RETURN_CODE_63.ApiSuccess:
							r = RETURN_CODE.ApiSuccess;
							break;
						case RETURN_CODE_63.ApiUnsupportedFunction:
							r = RETURN_CODE.ApiUnsupportedFunction;
							break;
						case RETURN_CODE_63.ApiVPDNotSupported:
							r = RETURN_CODE.ApiVPDNotSupported;
							break;
						case RETURN_CODE_63.ApiWaitCanceled:
							r = RETURN_CODE.ApiWaitCanceled;
							break;
						case RETURN_CODE_63.ApiWaitTimeout:
							r = RETURN_CODE.ApiWaitTimeout;
							break;
						default:
							r = RETURN_CODE.ApiFailed;
							break;
					}

					return (r);
				}

				private static RETURN_CODE Find(ref DEVICE_KEY_63 pDevice, SByte DeviceNumber) {
					return (ConvertReturnCode(PlxPci_DeviceFind(ref pDevice, DeviceNumber)));
				}

				private RETURN_CODE Open(ref DEVICE_KEY_63 pDevice, out DEVICE_OBJECT_63 pHandle) {
					RETURN_CODE r;
					r = ConvertReturnCode(PlxPci_DeviceOpen(ref pDevice, out pHandle));
					return (r);
				}

				private RETURN_CODE Close(ref DEVICE_OBJECT_63 pDevice) {
					return(ConvertReturnCode(PlxPci_DeviceClose(ref pDevice)));
				}

				long boardNumber;
				DEVICE_OBJECT_63 Device;


				/// <summary>
				/// Constructor - find and open the device
				/// </summary>
				public ALPLX63_8111(long boardNumber) {
					this.boardNumber = boardNumber;

					// The arrays are sized to the SizeConst lengths so Device can be marshaled
					// even if Open never fills it in. The finalizer calls Close on it, and
					// finalizers also run for objects whose constructor threw.
					Device = new DEVICE_OBJECT_63();

					Device.PciBar = new PLX_PCI_BAR_PROP_63[6];
					Device.PciBarVa = new UInt64[6];
					Device.BarMapRef = new SByte[6];
					Device.Reserved = new UInt32[8];

					DEVICE_KEY_63 key = new DEVICE_KEY_63();

					// The key matches vendor 0x10B5, device 0x8111. The -1 and 0xFFFF values are
					// wildcards for bus, slot, function, sub IDs, revision and instance.
					key.IsValidTag = 0xFFFFFFFF;
					key.bus = -1;
					key.slot = -1;
					key.function = -1;
					key.VendorId = 0x10B5;
					key.DeviceId = 0x8111;
					key.SubVendorId = 0xFFFF;
					key.SubDeviceId = 0xFFFF;
					key.Revision = -1;
					key.ApiIndex = -1;
					key.DeviceNumber = -1;

					RETURN_CODE ret;

					// Find picks the match at index boardNumber, so board 0 is the first card
					// found. The SByte cast keeps only the low 8 bits, so numbers above 127 wrap.
					ret = Find(ref key, (SByte)boardNumber);
					if (ret != RETURN_CODE.ApiSuccess) {
						throw new exPLXNotFound();
					}

					// Open receives the key as Find left it, so Find must run first. Either
					// failure throws before Device is used.
					ret = Open(ref key, out Device);
					if (ret != RETURN_CODE.ApiSuccess) {
						throw new exPLXOpenFailed();
					}
				}

				/// <summary>
				/// Dispose
				/// </summary>
				public void Dispose() {
					// Any exception from Close, such as a missing PlxApi631.dll, is swallowed, so
					// neither Dispose nor the finalizer throws from it.
					try {
						Close(ref Device);
					}
					catch {
					}

					// After an explicit Dispose the finalizer is skipped, so the GC does not
					// repeat Close.
					GC.SuppressFinalize(this);
				}

				/// <summary>
				/// Destructor
				/// </summary>
				~ALPLX63_8111() {
					Dispose();
				}

				/// <summary>
				/// Reset - not implemented
				/// </summary>
				public void Reset() {
				}

				
				/// <summary>
				/// Static function to determine how many pci cards there are
				/// </summary>
				/// <returns>The number of PCI cards present</returns>
				public static long GetNumberofBoards() {
					// Counts cards by calling Find with index 0, 1, 2 and so on until the first
					// failure; three cards give three successes and then a failure at index 3. Any
					// exception, for instance a missing PlxApi631.dll, makes the count 0.
					long n = 0;

					try {
						RETURN_CODE ret = RETURN_CODE.ApiSuccess;
						int index = 0;

						while (ret == RETURN_CODE.ApiSuccess) {
							// The key is rebuilt on every pass so each Find starts from the same
							// wildcards.
							DEVICE_KEY_63 key = new DEVICE_KEY_63();

							key.IsValidTag = 0xFFFFFFFF;
							key.bus = -1;
							key.slot = -1;
							key.function = -1;
							key.VendorId = 0x10B5;
							key.DeviceId = 0x8111;
							key.SubVendorId = 0xFFFF;
							key.SubDeviceId = 0xFFFF;
							key.Revision = -1;
							key.ApiIndex = -1;
							key.DeviceNumber = -1;

							ret = Find(ref key, (SByte)index);

							if (ret == RETURN_CODE.ApiSuccess) {
								++index;
								++n;
							}
						}
					}
					catch {
						n = 0;
					}

					return (n);
				}



				public void WriteRegister(Int16 reg, Int32 val) {
					PlxPci_PciRegisterWriteFast(ref Device, reg, val);
				}

				/// <summary>
				/// 0x84 selects the register and 0x88 carries the data, so the select write must
				/// come first. Two threads interleaving these pairs would send data to the wrong
				/// register.
				/// </summary>
				public void WriteMainControlRegister(Int16 reg, Int32 val) {
					PlxPci_PciRegisterWriteFast(ref Device, 0x84, (Int32)reg);
					PlxPci_PciRegisterWriteFast(ref Device, 0x88, val);
				}

      public int ReadRegister(Int16 reg) {
          int v = 0;
          unsafe
               {
                  RETURN_CODE_63 r;
                  v = PlxPci_PciRegisterReadFast(ref Device, reg, &r);
               }
          return (v);
				}

				/// <summary>
				/// Same select-then-transfer order as WriteMainControlRegister: the select must
				/// land before 0x88 is read.
				/// </summary>
				public int ReadMainControlRegister(Int16 reg) {
          int v = 0;

          PlxPci_PciRegisterWriteFast(ref Device, 0x84, reg);

          unsafe
               {
                  RETURN_CODE_63 r;
                  v = PlxPci_PciRegisterReadFast(ref Device, 0x88, &r);          
               }
          return (v);
				}

				#region ISIP Members

				/// <summary>
				/// SIPEnable - Set the SIP Command register to tell it we're talking SIP.
				/// </summary>
				public void SIPEnable() {
					// This is the same select word the EEPROM routines below write to 0x84;
					// SerialSIPEepromRead gives it as decimal 4100.
					PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004);
				}

				/// <summary>
				/// SIPEepromStatus - Read EEPROM status register.  There
				/// are no bits assigned to this register.  Any value that
				/// shows up is considered an error condition.
				/// </summary>
				/// <returns>Status</returns>
				public byte SIPEepromStatus() {
					PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004);
					return (EEStatus());
				}

				/// <summary>
				/// SerialSIPEepromWrite - Write data to EEPROM in serial mode.
				/// EEPROM device actually connected to CPLD.
				/// Format of EEPROM is:
				///  2 byte FID 23CA
				///  2 byte Length of eeprom user data
				///  The Original Standard data from the vendor
				///  2 byte Length of extended user data for custom additions
				///  The Custom Data
				/// </summary>
				/// <param name="buffer">Array of the data</param>
				public void SerialSIPEepromWrite(byte[] buffer) {
					// The byte count comes from the buffer's own header: 2 FID bytes, a 2-byte
					// little-endian user length, the user data, a 2-byte extended length and the
					// extended data. User length 100 and extended length 10 give 116 bytes, and
					// the buffer must hold at least that many.
					PlxPci_PciRegisterWriteFast(ref Device, 0x84, 0x1004); // Enable SIP
					int ptr = 2;
					int userlen;
					userlen = buffer[ptr] + (buffer[ptr + 1] << 8);
					ptr += 2;
					ptr += userlen;
					int extuserlen;
					extuserlen = buffer[ptr] + (buffer[ptr + 1] << 8);
					ptr += 2;
					ptr += extuserlen;

					for (int j = 0; j < ptr; j++) {
						// At every 32-byte boundary, the write enable and address j are sent three
						// times with 100 ms pauses. So 116 bytes cost four blocks and about 1.2 s
						// of sleeping.
						if ((j % 32) == 0) {
							EEWriteEnable(j);
							Thread.Sleep(100);
							EEWriteEnable(j);
							Thread.Sleep(100);
							EEWriteEnable(j);
							Thread.Sleep(100);
						}
						EEWriteByte(buffer[j]);
					}

					EEOff();
				}

				/// <summary>
				/// EEWriteEnable - Temporary to handle windows time-slice issues for
				/// writing.  15mS is the longest for 2 bytes to be written on a 
				/// at93C86
				/// </summary>
				/// <param name="offset">Offset into EEPROM</param>
				private void EEWriteEnable(int offset) {
					// EEOff between the two commands ends the first before the second starts. The
					// address goes high byte first, so offset 288 (0x0120) sends 0x01 then 0x20.
					EEOff();
					EEWriteByte(6);
					EEOff();
					EEWriteByte(2);
					EEWriteByte((byte)((offset&0xff00)>>8));
					EEWriteByte((byte)(offset&0xff));
				}

				/// <summary>
				/// SerialSIPEepromRead - Read data from EEPROM in serial mode.
				/// EEPROM device actually connected to CPLD.
				/// Format of EEPROM is:
				///  2 byte FID 23CA
				///  2 byte Length of eeprom user data
				///  The Original Standard data from the vendor
				///  2 byte Length of extended user data for custom additions
				///  The Custom Data
				/// </summary>
				/// <param name="buffer">Array to hold the returned bytes</param>
				public void SerialSIPEepromRead(byte[] buffer) {
					PlxPci_PciRegisterWriteFast(ref Device, 0x84, 4100); // Enable SIP
					EEWriteByte((byte)3); // Read Instruction
					EEWriteByte((byte)0); // Address MSB
					EEWriteByte((byte)0); // Address LSB
					buffer[0] = EEReadByte();
					buffer[1] = EEReadByte();

					int ptr = 2;
					// Only the first FID byte is checked; any other value skips all further reads.
					if (buffer[0] == 0x5A) {
						// The buffer must hold 6 + user length + extended length bytes. Both
						// lengths come from the EEPROM itself, and the loops below write that far.
						buffer[ptr] = EEReadByte();
						buffer[ptr + 1] = EEReadByte();
						int userlen;
						userlen = buffer[ptr] + (buffer[ptr + 1] << 8);
						ptr += 2;
						int i;
						for (i = 0; i < userlen; i++) {
							buffer[ptr + i] = EEReadByte();
						}
						ptr += userlen;
						buffer[ptr] = EEReadByte();
						buffer[ptr + 1] = EEReadByte();
						int extuserlen;
						extuserlen = buffer[ptr] + (buffer[ptr + 1] << 8);
						ptr += 2;
						for (i = 0; i < extuserlen; i++) {
							buffer[ptr + i] = EEReadByte();
						}
						ptr += extuserlen;
					}
					else {
						// With a user length of 0, the extended length sits at bytes 4 and 5.
						// Zeroing bytes 2 to 5 therefore makes both lengths read as 0 for a caller
						// parsing the header.
						buffer[2] = 0;
						buffer[3] = 0;
						buffer[4] = 0;
						buffer[5] = 0;
					}

					EEOff();
				}

				/// <summary>
				/// Wait for idle after a read or write
				/// Be Careful - reading the EEPROM can mask events in 
				/// the PLX chip...
				/// </summary>
				/// <returns>Status</returns>
				private int EEWaitIdle() {
					// Polls 0x88 up to 1000 times with no delay until bit 0x80000 clears, then
					// returns the whole register; EEReadByte takes bits 8 to 15 of it as data. How
					// long this allows depends on bus speed, and running out throws.
					unsafe
             		{
                  RETURN_CODE_63 r;

					      for (int j = 0; j < 1000; j++) {
						      int v;
						      v = PlxPci_PciRegisterReadFast(ref Device, 0x88, &r);
						      if ((v & 0x80000) == 0) {
							      return (v);
						      }
					      }
             }
					throw new Exception("EEPROM Timeout!");
				}

				/// <summary>
				/// Read the EEPROM status register
				/// </summary>
				/// <returns>Status byte</returns>
				private byte EEStatus() {
					EEWriteByte(5);
					byte v = EEReadByte();
					EEOff();
					return (v);
				}


				/// <summary>
				/// EEOff - shut off read/write of the EEPROM
				/// </summary>
				private void EEOff() {
					// Waiting first keeps the 0 write from cutting off a transfer still in
					// progress.
					EEWaitIdle();
					PlxPci_PciRegisterWriteFast(ref Device, 0x88, 0);
				}

				/// <summary>
				/// Read a byte from the EEPROM.
				/// </summary>
				/// <returns>A byte of data</returns>
				private byte EEReadByte() {
					EEWaitIdle();
					int w;
					// Once busy clears after the read word, the byte sits in bits 8 to 15, so a
					// register value of 0x00003A00 yields 0x3A.
					w = 0x60000;
					PlxPci_PciRegisterWriteFast(ref Device, 0x88, w);
					w = EEWaitIdle();
					return ((byte)((w & 0xFF00) >> 8));
				}

				/// <summary>
				/// Write a byte to the EEPROM
				/// </summary>
				/// <param name="val">Data to write</param>
				private void EEWriteByte(byte val) {
					EEWaitIdle();
					int w;
					w = 0x50000;
					// The data byte fills bits 0 to 7, so val 0x03 writes 0x50003.
					w |= val;
					PlxPci_PciRegisterWriteFast(ref Device, 0x88, w);
				}
				#endregion

			}
		}
	}
}
