using System;
using System.IO;
using System.Linq;
using nsNorriRix.nsAPI;
using nsNorriRix.nsHardware.SupportHW;
using Xunit;

namespace nsTests
{
  /// <summary>
  /// Listing the boards: ALDriver -> PCIBus -> ALPLX_* -> the bridge stand-in (stubs/), whose
  /// devices come from the settings file named by PLXSTUB_DEVICES; then the rules the listing rests on.
  /// </summary>
  [Collection("PCI bridge stand-in")]
  public class BridgeTests : IDisposable
  {
    // A new name for every test: the stand-in reads the file again only when the name changes.
    private readonly string devices = Path.Combine(Path.GetTempPath(), "plxstub-" + Guid.NewGuid().ToString("N") + ".txt");

    [Fact]
    public void DriverListsEachBoardWithItsTypeAndSerialNumber()
    {
      UseDevices(Board(0x4018, 0x0001, 41001, false), Board(0x1028, 0x0001, 20517, true), Board(0x20F7, 0x0003, 70003, false));

      ALBoardDesc[] boards = new ALDriver().boards;

      Assert.Equal(new[] { eBoardType.AL4108, eBoardType.AL8200, eBoardType.AL8xGT3 }, boards.Select(b => b.BoardType).ToArray());
      Assert.Equal(new[] { 41001, 20517, 70003 }, boards.Select(b => b.SerialNumber).ToArray());
    }

    [Fact]
    public void WithoutSettingsFileDriverListsNoBoards()
    {
      UseDevices(Board(0x4018, 0x0001, 41001, false));
      Assert.Single(new ALDriver().boards);

      // The stand-in drops its devices only if the driver released the board it listed.
      Environment.SetEnvironmentVariable("PLXSTUB_DEVICES", null);
      Assert.Empty(new ALDriver().boards);
    }

    [Theory]
    [InlineData(0x1234, 0x0001)] // device ID in no list
    [InlineData(0x20F7, 0x0999)] // 8xGT device ID, subsystem ID in no list
    public void UnknownIdGivesUnknownBoardType(int deviceId, int subsystemId)
    {
      UseDevices(Board(deviceId, subsystemId, 1234, false));

      ALBoardDesc board = Assert.Single(new ALDriver().boards);

      Assert.Equal(eBoardType.Unknown, board.BoardType);
      Assert.Equal(1234, board.SerialNumber);
    }

    // New layout (byte 0xFF != 0xFF): serial little-endian at 0xF9, revisions at 0xF8/0xF7/0xF6, no
    // memory size. Old layout (byte 0xFF == 0xFF): serial big-endian at 0x5D, revisions at
    // 0x61/0x62/0x63, memory size at 0x64.
    [Theory]
    [InlineData(false, 0xF9, 0x0D0C0B0A, 0xF8, 0xF7, 0xF6, 0)]
    [InlineData(true, 0x5D, 0x0A0B0C0D, 0x61, 0x62, 0x63, 0x11)]
    public void EepromLayoutGivesSerialNumberAndRevisions(bool oldLayout, int serialAt, int serial,
      int boardRevAt, int assemblyRevAt, int epldRevAt, int memSize)
    {
      byte[] ee = Eeprom(0x4018, 0x0001);
      ee[0xFF] = (byte)(oldLayout ? 0xFF : 0x00);
      new byte[] { 0x0A, 0x0B, 0x0C, 0x0D }.CopyTo(ee, serialAt);
      ee[boardRevAt] = 1;
      ee[assemblyRevAt] = 2;
      ee[epldRevAt] = 3;
      ee[0x64] = 0x11;
      UseDevices(Line(ee));

      PCIBus pci = new PCIBus(0, false);
      try
      {
        Assert.Equal(serial, pci.SerialNumber);
        Assert.Equal(new[] { 1, 2, 3, memSize }, new[] { pci.BoardRevision, pci.AssemblyRevision, pci.EPLDRevision, pci.MemSize });
      }
      finally
      {
        pci.Dispose();
      }
    }

    // The register is filled with prefill, then a value wider than the field is written: the field
    // takes the value's low bits and every other bit of the dword keeps its value.
    [Theory]
    [InlineData(eREG_SIZE.RBW_BYTE, 0x78u, 3, 0xA5A5A57Du, 0x15u, 0x5u, 0xA5A5A52Du)]
    [InlineData(eREG_SIZE.RBW_WORD, 0x0FF0u, 4, 0xA5A5AFF5u, 0x13Cu, 0x3Cu, 0xA5A5A3C5u)]
    [InlineData(eREG_SIZE.RBW_LONG, 0x00FFFF00u, 8, 0x5AFFFF5Au, 0x12345u, 0x2345u, 0x5A23455Au)]
    public void MaskedWriteKeepsNeighbouringBits(eREG_SIZE size, uint mask, int shift, uint prefill,
      uint value, uint field, uint after)
    {
      UseDevices(Board(0x4018, 0x0001, 41001, false));
      PCIBus pci = new PCIBus(0, false);
      try
      {
        pci.P.Set_uint(0x40, prefill);
        TRegister reg = new TRegister(pci.P, 0x40, size, mask, shift);

        reg.Set(value);

        Assert.Equal(field, reg.Get());
        Assert.Equal(after.ToString("X8"), pci.P.Get_uint(0x40).ToString("X8"));
      }
      finally
      {
        pci.Dispose();
      }
    }

    public void Dispose()
    {
      Environment.SetEnvironmentVariable("PLXSTUB_DEVICES", null);
      File.Delete(devices);
    }

    private void UseDevices(params string[] lines)
    {
      File.WriteAllLines(devices, lines);
      Environment.SetEnvironmentVariable("PLXSTUB_DEVICES", devices);
    }

    /// <summary>The 256-byte EEPROM image with the IDs (stubs/devices.example lists the offsets).</summary>
    private static byte[] Eeprom(int deviceId, int subsystemId)
    {
      byte[] ee = new byte[256];
      ee[0x00] = (byte)deviceId; ee[0x01] = (byte)(deviceId >> 8);
      ee[0x02] = 0x32; ee[0x03] = 0x18;
      ee[0x44] = (byte)subsystemId; ee[0x45] = (byte)(subsystemId >> 8);
      ee[0x46] = 0x32; ee[0x47] = 0x18;
      return ee;
    }

    private static string Board(int deviceId, int subsystemId, int serial, bool oldLayout)
    {
      byte[] ee = Eeprom(deviceId, subsystemId);
      byte[] sn = BitConverter.GetBytes(serial);
      if (oldLayout)
      {
        ee[0xFF] = 0xFF;
        Array.Reverse(sn);
        sn.CopyTo(ee, 0x5D);
      }
      else
        sn.CopyTo(ee, 0xF9);
      return Line(ee);
    }

    private static string Line(byte[] ee)
    {
      return string.Format("vendor=0x1832 device=0x{0:X2}{1:X2} subvendor=0x1832 subdevice=0x{2:X2}{3:X2} eeprom={4}",
        ee[0x01], ee[0x00], ee[0x45], ee[0x44], BitConverter.ToString(ee).Replace("-", ""));
    }
  }
}
