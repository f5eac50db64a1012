/*
 * Drives a temperature monitor through an I2C controller. Each register access is a fixed sequence
 * of Data writes and send_cmd calls, and every property get runs a fresh bus transaction with no
 * caching. The constructor writes the configuration straight away, so a bus failure surfaces as
 * exADM1032 from the constructor and no instance is produced.
 */
using System;

namespace nsNorriRix.nsHardware.SupportHW
{
	public class exADM1032:System.ApplicationException
	{
		public exADM1032():base("Unknown EEPROM SPD Exception")
		{
		}
		public exADM1032(string s):base(s)
		{
		}
	}

	[Serializable]
	public class ADM1032
	{
		// Registers
		private const byte ADM1032_R_LOCAL_TEMP			= 0x00;
		private const byte ADM1032_R_EXT_TEMP_H			= 0x01;
		private const byte ADM1032_R_STATUS				= 0x02;
		private const byte ADM1032_R_CONFIG				= 0x03;
		private const byte ADM1032_R_RATE				= 0x04;
		private const byte ADM1032_R_LOCAL_LIMIT_HIGH_H	= 0x05;
		private const byte ADM1032_R_LOCAL_LIMIT_LOW_H	= 0x06;
		private const byte ADM1032_R_EXT_LIMIT_HIGH_H	= 0x07;
		private const byte ADM1032_R_EXT_LIMIT_LOW_H	= 0x08;
		private const byte ADM1032_W_CONFIG				= 0x09;
		private const byte ADM1032_W_RATE				= 0x0A;
		private const byte ADM1032_W_LOCAL_HIGH_LIMIT_H	= 0x0B;
		private const byte ADM1032_W_LOCAL_LOW_LIMIT_H	= 0x0C;
		private const byte ADM1032_W_EXT_HIGH_LIMIT_H	= 0x0D;
		private const byte ADM1032_W_EXT_LOW_LIMIT_H	= 0x0E;
		private const byte ADM1032_W_ONE_SHOT			= 0x0F;
		private const byte ADM1032_R_EXT_TEMP_L			= 0x10;
		private const byte ADM1032_EXT_OFFSET_H			= 0x11;
		private const byte ADM1032_EXT_OFFSET_L			= 0x12;
		private const byte ADM1032_EXT_HIGH_LIMIT_L		= 0x13;
		private const byte ADM1032_EXT_LOW_LIMIT_L		= 0x14;
		private const byte ADM1032_EXT_THERM_LIMIT		= 0x19;
		private const byte ADM1032_LOCAL_THERM_LIMIT	= 0x20;
		private const byte ADM1032_THERM_HYSTERESIS		= 0x21;
		private const byte ADM1032_CONSECUTIVE_ALERT	= 0x22;

		private const byte ADM1032_R_MANUFACTURER		= 0xFE;
		private II2C i2c;
		/// <summary>
		/// The read address is always the write address plus one, as set in the constructor.
		/// </summary>
		private byte WADDR;
		private byte RADDR;

		public ADM1032(II2C i2c, byte Address)
		{
			this.i2c = i2c;
			this.WADDR = Address;
			this.RADDR = (byte)(Address + 1);
			Setup();
		}

		/// <summary>
		/// Sends the device address, register address and value in turn. Any step that send_cmd
		/// reports as failed issues command 0x04 and throws exADM1032 naming that step; a
		/// successful write also ends with 0x04.
		/// </summary>
		private void WriteByte(byte Addr, byte Val)
		{
			i2c.Data = WADDR;
			//Wait for start
			if(i2c.send_cmd(0x08) != true)
			{
				i2c.send_cmd(0x04);
				throw new exADM1032("Write Start Failed");
			}

			//write address
			i2c.Data = Addr;
			if(i2c.send_cmd(0x00) != true)
			{
				i2c.send_cmd(0x04);
				throw new exADM1032("Write Failed");
			}

			//Write data
			i2c.Data = Val;
			if(i2c.send_cmd(0x00) != true)
			{
				i2c.send_cmd(0x04);
				throw new exADM1032("Write Failed");
			}

			i2c.send_cmd(0x04);
		}

		/// <summary>
		/// First writes the register address as a write transaction, then opens a read with RADDR
		/// and takes one byte from Data. The result of the 0x01 command is not checked, so only the
		/// two start steps and the address write can throw.
		/// </summary>
		private byte ReadByte(byte Addr)
		{
			i2c.Data = WADDR;
			//Wait for start
			if(i2c.send_cmd(0x08) != true)
			{
				i2c.send_cmd(0x04);
				throw new exADM1032("Write Start Failed");
			}

			//write address
			i2c.Data = Addr;
			if(i2c.send_cmd(0x00) != true)
			{
				i2c.send_cmd(0x04);
				throw new exADM1032("Write Failed");
			}

			i2c.send_cmd(0x04);

			i2c.Data = RADDR;
			//Wait for start
			if(i2c.send_cmd(0x08) != true)
			{
				i2c.send_cmd(0x04);
				throw new exADM1032("Read Start Failed");
			}

			i2c.send_cmd(0x01);
			
			byte Data = i2c.Data;

			i2c.send_cmd(0x04);

			return Data;
		}

		/// <summary>
		/// Writes, in order: configuration, conversion rate, the external and local therm limits,
		/// and the hysteresis.
		/// </summary>
		private void Setup()
		{
			WriteByte(ADM1032_W_CONFIG, 0x80);
			WriteByte(ADM1032_W_RATE, 0x06);
		
			WriteByte(ADM1032_EXT_THERM_LIMIT, 105);
			WriteByte(ADM1032_LOCAL_THERM_LIMIT, 90);
		
			WriteByte(ADM1032_THERM_HYSTERESIS, 5);
		}

		/// <summary>
		/// Each get runs a full bus transaction and may throw exADM1032.
		/// </summary>
		public byte Status
		{
			get
			{
				return ReadByte(ADM1032_R_STATUS);
			}
		}

		public byte Ext_Temp
		{
			get
			{
				return ReadByte(ADM1032_R_EXT_TEMP_H);
			}
		}

		public byte Int_Temp
		{
			get 
			{
				return ReadByte(ADM1032_R_LOCAL_TEMP);
			}
		}

		public byte Manufacturer
		{
			get
			{
				return ReadByte(ADM1032_R_MANUFACTURER);
			}
		}
	}
}
