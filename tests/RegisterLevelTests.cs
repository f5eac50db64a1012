using System;
using System.IO;
using System.Threading;
using nsNorriRix.nsHardware;
using Xunit;

namespace nsTests
{
  /// <summary>
  /// The register level of each PCI board family (nsHardware.nsAL4108.AL4108, nsAL212.AL212,
  /// nsAL1G.AL1G, nsAL8xGT.AL8xGT, over their FPGA_xxx maps) on a simulated device of its type from
  /// the bridge stand-in (stubs/). The stand-in has no FPGA, so opening stops where the code first
  /// waits for the board: CONF_DONE after the image is written.
  /// </summary>
  [Collection("PCI bridge stand-in")]
  public class RegisterLevelTests : IDisposable
  {
    // A new name for every test: the stand-in reads the file again only when the name changes.
    private readonly string devices = Path.Combine(Path.GetTempPath(), "plxstub-" + Guid.NewGuid().ToString("N") + ".txt");

    [Theory]
    [InlineData("AL4108", 0x4018, 0x0001)]
    [InlineData("AL212", 0x102C, 0x0001)]
    [InlineData("AL1G", 0x10A8, 0x0001)]
    [InlineData("AL8xGT", 0x20F7, 0x0003)]
    public void OpeningLoadsImageAndStopsWaitingForConfDone(string family, int deviceId, int subsystemId)
    {
      byte[] ee = new byte[256];
      ee[0x00] = (byte)deviceId; ee[0x01] = (byte)(deviceId >> 8);
      ee[0x44] = (byte)subsystemId; ee[0x45] = (byte)(subsystemId >> 8);
      File.WriteAllText(devices, string.Format("vendor=0x1832 device=0x{0:X4} subvendor=0x1832 subdevice=0x{1:X4} eeprom={2}\n",
        deviceId, subsystemId, BitConverter.ToString(ee).Replace("-", "")));
      Environment.SetEnvironmentVariable("PLXSTUB_DEVICES", devices);

      // On a thread with a time limit, so that a wait that never ends fails the test.
      Exception error = null;
      Thread t = new Thread(() => { try { Open(family); } catch (Exception e) { error = e; } });
      t.IsBackground = true;
      t.Start();
      Assert.True(t.Join(TimeSpan.FromSeconds(30)), family + " did not stop");

      exHardware ex = Assert.IsType<exHardware>(error);
      Assert.Equal("The FPGA did not finish its configuration", ex.Message);
    }

    private static void Open(string family)
    {
      switch (family)
      {
        case "AL4108": new nsNorriRix.nsHardware.nsAL4108.AL4108(0); break;
        case "AL212": new nsNorriRix.nsHardware.nsAL212.AL212(0); break;
        case "AL1G": new nsNorriRix.nsHardware.nsAL1G.AL1G(0); break;
        case "AL8xGT": new nsNorriRix.nsHardware.nsAL8xGT.AL8xGT(0); break;
      }
    }

    public void Dispose()
    {
      // The constructor that threw never returned its board: its finalizer closes the device, so
      // that the stand-in can read the next test's settings file.
      GC.Collect();
      GC.WaitForPendingFinalizers();
      Environment.SetEnvironmentVariable("PLXSTUB_DEVICES", null);
      File.Delete(devices);
    }
  }
}
