/*
 * Sends I2C commands through hardware registers. send_cmd waits for an optional busy register to
 * read zero, then for bit 0x10 of the command register to clear. It writes the command with that
 * bit set, waits for the bit to clear again and returns bit 0x20 as its result. Data reads and
 * writes the data register directly.
 */
using System;

namespace nsNorriRix.nsHardware.nsAL8xGT
{
	[Serializable()]
	internal class I2C_8xGT : nsNorriRix.nsHardware.SupportHW.II2C
	{
        private nsNorriRix.nsHardware.SupportHW.IRegister DataReg;
        private nsNorriRix.nsHardware.SupportHW.IRegister CmdReg;
        private nsNorriRix.nsHardware.SupportHW.IRegister InterfaceBusy;

        public I2C_8xGT( nsNorriRix.nsHardware.SupportHW.IRegister CmdReg, nsNorriRix.nsHardware.SupportHW.IRegister DataReg, nsNorriRix.nsHardware.SupportHW.IRegister Busy )
		{
            this.CmdReg = CmdReg;
            this.DataReg  = DataReg;
            InterfaceBusy = Busy;
		}

        private void WaitForInterface()
        {
            if( InterfaceBusy != null )
            {
                while( InterfaceBusy.Get() != 0 )
                    ;
            }
        }

		public byte Data
		{
			get
			{
                return (byte)DataReg.Get();
			}

			set
			{
                DataReg.Set( value );
			}
		}

		public bool send_cmd( byte command )
		{
            WaitForInterface();

			byte status = 0x10;
			// None of these wait loops has a limit, so a register that never clears blocks the
			// caller forever.
			while ((status & 0x10)==0x10)
                status = (byte)CmdReg.Get();

            CmdReg.Set( (byte)(command | 0x10) );
            
			status = 0x10;
			while ((status & 0x10)==0x10)
                status = (byte)CmdReg.Get();

			return ((status & 0x20)==0x20);
		}
	}
}
