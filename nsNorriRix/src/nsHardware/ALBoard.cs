/*
 * Picks the driver class for the first A/D board the driver reports and forwards the IALBoard
 * members to it. The constructor reads the type of board 0, creates the matching board object for
 * index 0 and stores it in board. Every property and dump method then delegates to that object.
 */
using System.Runtime.CompilerServices;
using nsNorriRix.nsHardware.nsALDriver;

namespace nsNorriRix.nsHardware
{
	public class ALBoard : IALBoard
	{
		public IALBoard board;

		public ALBoard()
		{ 
            ALDriver drive = new ALDriver(); 

			// Only the first entry of boards is examined. A type outside the four handled ones
			// throws exALBoard, so an ALBoard never exists without a board behind it.
			switch(drive.boards[0].BoardType)
			{
                case eBoardType.AL4108:
                    board = new nsNorriRix.nsHardware.nsAL4108.AL4108(0);
                    break;
                case eBoardType.AL212:
			        board = new nsNorriRix.nsHardware.nsAL212.AL212(0);
			        break;
                case eBoardType.AL8200:
				    board = new nsNorriRix.nsHardware.nsAL8200.AL8200(0);
				    break;
                case eBoardType.AL1G:
                    board = new nsNorriRix.nsHardware.nsAL1G.AL1G(0);
                    break;
                default:
				    throw new exALBoard("No Supported A/D boards Found.");
			}
		}

		#region IALBoard Members

		#region Default Implementations
		public int SerialNumber 
		{
			get{ return board.SerialNumber; } 
		}
		public string BoardType 
		{
			get{ return board.BoardType; } 
		}
		public int FPGAVersion 
		{
			get{ return board.FPGAVersion; } 
		}
		public int OEMNumber 
		{ 
			get { return board.OEMNumber; }
			set { board.OEMNumber = value; }
		}
		public int subSystemID 
		{ 
			get { return board.subSystemID; }
			// The int is narrowed to ushort without a check, so 70000 is passed on as 4464; the
			// two setters below narrow to short the same way.
			set { board.subSystemID = (ushort)value; }
		}
		public int subVendorID 
		{
			get { return board.subVendorID; }
			set { board.subVendorID = (short)value; }
		}
        public int CustomerNumber
        {
            get { return board.CustomerNumber; }
            set { board.CustomerNumber = (short)value; }
        }
		#endregion
		

		public string DumpFPGARegs()
		{
			return board.DumpFPGARegs();
		}

		public string DumpPLXRegs()
		{
			return board.DumpPLXRegs();
		}
		#endregion
	}
}
