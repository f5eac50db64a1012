/*
 * Holds one gate's settings (start, length, threshold voltage, peak mode, channel) and the results
 * a gate reports (peak voltages and times of flight, rising and falling edges). Both classes
 * round-trip through Config: ToXML stores each field as a string under a fixed key beneath a root
 * node named by ConfigNodeName, and FromXML parses the same keys back. The key names must match in
 * both methods, or saved data stops loading.
 */
using System;
namespace nsCyvaBex{
	public class ALGateSettings : IXML{
		public decimal StartInSeconds;
		public decimal LengthInSeconds;
		public decimal ThresholdVoltage;
		public bool AbsoluteThreshold;
		public ALPeakMode PeakMode;
		public int Channel;

		/// <summary>
		/// Root element name used by ToXML; it can be changed through ConfigNodeName.
		/// </summary>
		protected string MyConfigNodeName = "ALGateSettings";

		public ALGateSettings(decimal NewStartInSeconds,decimal NewLengthInSeconds,decimal NewThresholdVoltage,bool NewAbsoluteThreshold,ALPeakMode NewPeakMode,int NewChannel){
			StartInSeconds = NewStartInSeconds;
			LengthInSeconds = NewLengthInSeconds;
			ThresholdVoltage = NewThresholdVoltage;
			AbsoluteThreshold = NewAbsoluteThreshold;
			PeakMode = NewPeakMode;
			Channel = NewChannel;
		}//end constructor
		/// <summary>
		/// Leaves every field at its type default, for FromXML or the caller to fill in.
		/// </summary>
		public ALGateSettings(){
		}//end constructor
		public string ConfigNodeName{
			get{return MyConfigNodeName;}
			set{MyConfigNodeName = value;}
		}
		#region IXML Members

		public string ToXML()
		{
			Config cfg = new Config("<" + ConfigNodeName + "/>");
			// ToString and the Parse calls in FromXML both use the current culture, so text saved
			// under one decimal separator may fail to parse under another.
			cfg["StartInSeconds"] = StartInSeconds.ToString();
			cfg["LengthInSeconds"] = LengthInSeconds.ToString();
			cfg["ThresholdVoltage"] = ThresholdVoltage.ToString();
			cfg["AbsoluteThreshold"] = AbsoluteThreshold.ToString();
			// PeakMode is stored by its enum name, which Enum.Parse needs, so renaming an
			// ALPeakMode member makes older saved data fail to load.
			cfg["PeakMode"] = PeakMode.ToString();
			cfg["Channel"] = Channel.ToString();
			return cfg.ToXML();
		}

		public void FromXML(string XMLText)
		{
			Config cfg = new Config(XMLText);
			// A value that Decimal.Parse or bool.Parse rejects throws out of FromXML, and fields
			// assigned before it keep their new values.
			StartInSeconds = System.Decimal.Parse(cfg["StartInSeconds"]);
			LengthInSeconds = System.Decimal.Parse(cfg["LengthInSeconds"]);
			ThresholdVoltage = System.Decimal.Parse(cfg["ThresholdVoltage"]);
			AbsoluteThreshold = bool.Parse(cfg["AbsoluteThreshold"]);
			PeakMode = (ALPeakMode)System.Enum.Parse(typeof(ALPeakMode),cfg["PeakMode"]);
			// Only Channel has a fallback: any failure reading or parsing it gives channel 0, so
			// settings saved without a Channel key still load.
			try { Channel = int.Parse(cfg["Channel"]); }
			catch { Channel = 0; }
		}
		#endregion
	}//end class ALGateSettings
	
	public class ALGateResults : IXML{
		public bool PositivePeakFound;
		public decimal PositivePeakVoltage;
		public decimal PositivePeakTOFSeconds;
		public bool NegativePeakFound;
		public decimal NegativePeakVoltage;
		public decimal NegativePeakTOFSeconds;
		public bool RisingEdgeFound;
		public decimal RisingEdgeTOFSeconds;
		public bool FallingEdgeFound;
		public decimal FallingEdgeTOFSeconds;

		protected string MyConfigNodeName = "ALGateResults";

		/// <summary>
		/// The parameters come in a different order from the fields: both voltages first, then each
		/// found flag with its time. Callers must follow this order, because swapping two decimals
		/// still compiles.
		/// </summary>
		public ALGateResults(decimal NewPositivePeakVoltage,
												decimal NewNegativePeakVoltage,
												bool NewPositivePeakFound,
												decimal NewPositivePeakTOFSeconds,
												bool NewNegativePeakFound,
												decimal NewNegativePeakTOFSeconds,
												bool NewRisingEdgeFound,
												decimal NewRisingEdgeTOFSeconds,
												bool NewFallingEdgeFound,
												decimal NewFallingEdgeTOFSeconds){
			PositivePeakVoltage = NewPositivePeakVoltage;
			NegativePeakVoltage = NewNegativePeakVoltage;
			PositivePeakFound = NewPositivePeakFound;
			PositivePeakTOFSeconds = NewPositivePeakTOFSeconds;
			NegativePeakFound = NewNegativePeakFound;
			NegativePeakTOFSeconds = NewNegativePeakTOFSeconds;
			RisingEdgeFound = NewRisingEdgeFound;
			RisingEdgeTOFSeconds = NewRisingEdgeTOFSeconds;
			FallingEdgeFound = NewFallingEdgeFound;
			FallingEdgeTOFSeconds = NewFallingEdgeTOFSeconds;
		}//end constructor
		public ALGateResults(){
		}//end constructor

		/// <summary>
		/// Sets every field back to zero or false, the same state the parameterless constructor
		/// gives.
		/// </summary>
		public void Clear(){
			PositivePeakVoltage = 0;
			NegativePeakVoltage = 0;
			PositivePeakFound = false;
			PositivePeakTOFSeconds =0;
			NegativePeakFound = false;
			NegativePeakTOFSeconds = 0;
			RisingEdgeFound = false;
			RisingEdgeTOFSeconds = 0;
			FallingEdgeFound = false;
			FallingEdgeTOFSeconds = 0;
		}//end method Clear()
		public string ConfigNodeName{
			get{return MyConfigNodeName;}
			set{MyConfigNodeName = value;}
		}
		#region IXML Members

		public string ToXML()
		{
			Config cfg = new Config("<" + ConfigNodeName + "/>");
			cfg["PositivePeakFound"] = PositivePeakFound.ToString();
			cfg["PositivePeakVoltage"] = PositivePeakVoltage.ToString();
			cfg["PositivePeakTOFSeconds"] = PositivePeakTOFSeconds.ToString();
			cfg["NegativePeakFound"] = NegativePeakFound.ToString();
			cfg["NegativePeakVoltage"] = NegativePeakVoltage.ToString();
			cfg["NegativePeakTOFSeconds"] = NegativePeakTOFSeconds.ToString();
			cfg["RisingEdgeFound"] = RisingEdgeFound.ToString();
			cfg["RisingEdgeTOFSeconds"] = RisingEdgeTOFSeconds.ToString();
			cfg["FallingEdgeFound"] = FallingEdgeFound.ToString();
			cfg["FallingEdgeTOFSeconds"] = FallingEdgeTOFSeconds.ToString();
			return cfg.ToXML();
		}

		/// <summary>
		/// Unlike ALGateSettings, no key has a fallback here: all ten keys must be present and
		/// parse.
		/// </summary>
		public void FromXML(string XMLText)
		{
			Config cfg = new Config(XMLText);
			PositivePeakFound = bool.Parse(cfg["PositivePeakFound"]);
			PositivePeakVoltage = System.Decimal.Parse(cfg["PositivePeakVoltage"]);
			PositivePeakTOFSeconds = System.Decimal.Parse(cfg["PositivePeakTOFSeconds"]);
			NegativePeakFound = bool.Parse(cfg["NegativePeakFound"]);
			NegativePeakVoltage = System.Decimal.Parse(cfg["NegativePeakVoltage"]);
			NegativePeakTOFSeconds = System.Decimal.Parse(cfg["NegativePeakTOFSeconds"]);
			RisingEdgeFound = bool.Parse(cfg["RisingEdgeFound"]);
			RisingEdgeTOFSeconds = System.Decimal.Parse(cfg["RisingEdgeTOFSeconds"]);
			FallingEdgeFound = bool.Parse(cfg["FallingEdgeFound"]);
			FallingEdgeTOFSeconds = System.Decimal.Parse(cfg["FallingEdgeTOFSeconds"]);
		}
		#endregion
	}//end class ALGateResults
}
