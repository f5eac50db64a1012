/*
 * Finds the installed boards and records each one's type and serial number. The constructor takes
 * the count from the first of five board-count queries that returns nonzero, then opens a PCIBus
 * for each index and maps its PCI device ID, and for two device IDs also its subsystem ID, to an
 * eBoardType. IDs not listed map to Unknown, and the results are left in the public boards array.
 */
using nsNorriRix.nsHardware.SupportHW;

namespace nsNorriRix.nsHardware.nsALDriver
{
  /// <summary>
  /// Plain record filled in by ALDriver for each board it finds.
  /// </summary>
  public class ALBoardDesc
  {
    #region Constructors
    public ALBoardDesc()       {}
    #endregion
    #region Public Members
    public eBoardType   BoardType;
    public int          SerialNumber;
    #endregion
  }
  public class ALDriver
  {
    #region Constructors
    public ALDriver()
    {
      long numBoards;

      // The queries are tried in this order and stop at the first nonzero count; if all return 0,
      // boards is an empty array and the loop does not run.
      numBoards   = ALPLX_71.GetNumberofBoards();
      if(numBoards == 0) numBoards   = ALPLX_63.GetNumberofBoards();
      if(numBoards == 0) numBoards   = ALPLX_52.GetNumberofBoards();
      if(numBoards == 0) numBoards   = ALPLX_44.GetNumberofBoards();
      if(numBoards == 0) numBoards   = ALPLX_35.GetNumberofBoards();

      boards      = new ALBoardDesc[numBoards];

      for (long i = 0; i < numBoards; i++)
      {
        PCIBus    bus;
        boards[i] = new ALBoardDesc();

        bus       = new PCIBus(i,false);

        //Determine the board type from the PCI device and subsystem IDs
        switch(bus.DeviceID)
        {
          // Several device IDs share a type, such as 0x1028 and 0x9028 both giving AL8200.
          case 0x4018:  boards[i].BoardType = eBoardType.AL4108;     break;
          case 0x1028:  boards[i].BoardType = eBoardType.AL8200;     break;
          case 0x102C:  boards[i].BoardType = eBoardType.AL212;      break;
          case 0x1058:  boards[i].BoardType = eBoardType.AL500;      break;
          case 0x10A8:  boards[i].BoardType = eBoardType.AL1G;       break;
          case 0x9028:  boards[i].BoardType = eBoardType.AL8200;     break;
          case 0x902C:  boards[i].BoardType = eBoardType.AL212;      break;
          case 0x90A8:  boards[i].BoardType = eBoardType.AL1G;       break;
          case 0x20A7:  boards[i].BoardType = eBoardType.AL82G;      break;
          // Device 0x8311 needs the subsystem ID to tell variants apart; an unlisted subsystem
          // gives Unknown.
          case 0x8311:
            switch(bus.subSystemID)
            {
              case 0x30:  boards[i].BoardType = eBoardType.AL8xGT3; break;
              case 0x15:  boards[i].BoardType = eBoardType.AL8xGT15;break;
              case 0x1010:boards[i].BoardType = eBoardType.AL8xGT1; break;
              case 0x1005:boards[i].BoardType = eBoardType.AL8xGT05;break;
              case 0x130: boards[i].BoardType = eBoardType.AL8xGTS3;break;
              case 0x115: boards[i].BoardType = eBoardType.AL8xGTS15;break;
              case 0x1110:boards[i].BoardType = eBoardType.AL8xGTS1;break;
              case 0x1105:boards[i].BoardType = eBoardType.AL8xGTS05;break;
              default:    boards[i].BoardType = eBoardType.Unknown; break;
            }
            break;
          // For 0x20F7 the subsystem ID picks the variant, and some pairs of IDs give the same
          // type, such as 1 and 0x101 both giving AL8xGT1.
          case 0x20F7:
            switch(bus.subSystemID)
            {
              case 0: boards[i].BoardType = eBoardType.AL83G;      break;
              case 1: boards[i].BoardType = eBoardType.AL8xGT1;    break;
              case 2: boards[i].BoardType = eBoardType.AL8xGT2;    break;
              case 3: boards[i].BoardType = eBoardType.AL8xGT3;    break;
              case 4: boards[i].BoardType = eBoardType.AL8xGT15;   break;
              case 5: boards[i].BoardType = eBoardType.AL8xGT05;   break;
              case 0x101: boards[i].BoardType = eBoardType.AL8xGT1;break;
              case 0x102: boards[i].BoardType = eBoardType.AL8xGT2;break;
              case 0x103: boards[i].BoardType = eBoardType.AL8xGT3;break;
              case 0x104: boards[i].BoardType = eBoardType.AL8xGT15;break;
              case 0x105: boards[i].BoardType = eBoardType.AL8xGT05;break;
              case 0x1001: boards[i].BoardType = eBoardType.AL8xGT10A;break;
              case 0x1002: boards[i].BoardType = eBoardType.AL8xGT05A;break;
              case 0x1003: boards[i].BoardType = eBoardType.AL8xGT052A;break;
              case 0x1101: boards[i].BoardType = eBoardType.AL8xGT10A;break;
              case 0x1102: boards[i].BoardType = eBoardType.AL8xGTS05A;break;
              case 0x1103: boards[i].BoardType = eBoardType.AL8xGTS052A;break;
              default:    boards[i].BoardType = eBoardType.Unknown; break;
            }
            break;
          default:      boards[i].BoardType = eBoardType.Unknown;    break;
        }
        // The serial number is copied whatever the type, including for Unknown boards.
        boards[i].SerialNumber  = bus.SerialNumber;
      }
    }
    #endregion
    #region Public Class Members
    /// <summary>
    /// One entry per board found, in bus index order, filled only by the constructor.
    /// </summary>
    public ALBoardDesc[] boards;
    #endregion
  }
}
