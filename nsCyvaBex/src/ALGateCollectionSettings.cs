/*
 * Holds fourteen flags that choose which gate results are kept, and carries them through a Config
 * built on one XML element. ToXML writes each flag under its own field name; FromXML reads the
 * same keys back in the same order, so a key added to one method has to be added to the other.
 */
using System;

namespace nsCyvaBex
{
	/// <summary>
	/// Which results of a gate are kept when collecting: peaks, times of flight, thickness from
	/// each time of flight, and (for the Absolute gate) the waveforms. Written to and read from
	/// an XML node named by ConfigNodeName.
	/// </summary>
	public class ALGateCollectionSettings : IXML
	{
		public bool CollectWF;
		public bool CollectAbsolutePeak;
		public bool CollectPositivePeak;
		public bool CollectNegativePeak;
		public bool CollectAbsoluteTOF;
		public bool CollectPositiveTOF;
		public bool CollectNegativeTOF;
		/// <summary>
		/// The rising and falling edge flags belong with the time-of-flight flags, and each
		/// time-of-flight flag has a matching thickness flag below.
		/// </summary>
		public bool CollectTOFRisingEdge;
		public bool CollectTOFFallingEdge;
		public bool CollectThicknessAbsoluteTOF;
		public bool CollectThicknessPositiveTOF;
		public bool CollectThicknessNegativeTOF;
		public bool CollectThicknessTOFRisingEdge;
		public bool CollectThicknessTOFFallingEdge;

		/// <summary>
		/// This name becomes the root tag that ToXML writes. FromXML never changes it, so loading
		/// settings keeps the current name.
		/// </summary>
		protected string MyConfigNodeName = "ALGateCollectionSettings";

		public string ConfigNodeName
		{
			get{return MyConfigNodeName;}
			set{MyConfigNodeName = value;}
		}

		#region IXML Members

		public string ToXML()
		{
			// The root starts as an empty element named after ConfigNodeName, for example
			// "<ALGateCollectionSettings/>". Renaming the node changes only this tag; the keys
			// stay the same.
			Config cfg = new Config("<" + ConfigNodeName + "/>");
			// bool.ToString writes "True" or "False", which bool.Parse in FromXML reads back.
			cfg["CollectWF"] = CollectWF.ToString();
			cfg["CollectAbsolutePeak"] = CollectAbsolutePeak.ToString();
			cfg["CollectPositivePeak"] = CollectPositivePeak.ToString();
			cfg["CollectNegativePeak"] = CollectNegativePeak.ToString();
			cfg["CollectAbsoluteTOF"] = CollectAbsoluteTOF.ToString();
			cfg["CollectPositiveTOF"] = CollectPositiveTOF.ToString();
			cfg["CollectNegativeTOF"] = CollectNegativeTOF.ToString();
			cfg["CollectTOFRisingEdge"] = CollectTOFRisingEdge.ToString();
			cfg["CollectTOFFallingEdge"] = CollectTOFFallingEdge.ToString();
			cfg["CollectThicknessAbsoluteTOF"] = CollectThicknessAbsoluteTOF.ToString();
			cfg["CollectThicknessPositiveTOF"] = CollectThicknessPositiveTOF.ToString();
			cfg["CollectThicknessNegativeTOF"] = CollectThicknessNegativeTOF.ToString();
			cfg["CollectThicknessTOFRisingEdge"] = CollectThicknessTOFRisingEdge.ToString();
			cfg["CollectThicknessTOFFallingEdge"] = CollectThicknessTOFFallingEdge.ToString();
			return cfg.ToXML();
		}

		/// <summary>
		/// Every key must be present and parse as a bool, or an exception escapes.
		/// </summary>
		public void FromXML(string XMLText)
		{
			// The fields are set one at a time. If a key fails to parse, the fields before it
			// already hold the new values and the later ones keep their old values.
			Config cfg = new Config(XMLText);
			CollectWF = bool.Parse(cfg["CollectWF"]);
			CollectAbsolutePeak = bool.Parse(cfg["CollectAbsolutePeak"]);
			CollectPositivePeak = bool.Parse(cfg["CollectPositivePeak"]);
			CollectNegativePeak = bool.Parse(cfg["CollectNegativePeak"]);
			CollectAbsoluteTOF = bool.Parse(cfg["CollectAbsoluteTOF"]);
			CollectPositiveTOF = bool.Parse(cfg["CollectPositiveTOF"]);
			CollectNegativeTOF = bool.Parse(cfg["CollectNegativeTOF"]);
			CollectTOFRisingEdge = bool.Parse(cfg["CollectTOFRisingEdge"]);
			CollectTOFFallingEdge = bool.Parse(cfg["CollectTOFFallingEdge"]);
			CollectThicknessAbsoluteTOF = bool.Parse(cfg["CollectThicknessAbsoluteTOF"]);
			CollectThicknessPositiveTOF = bool.Parse(cfg["CollectThicknessPositiveTOF"]);
			CollectThicknessNegativeTOF = bool.Parse(cfg["CollectThicknessNegativeTOF"]);
			CollectThicknessTOFRisingEdge = bool.Parse(cfg["CollectThicknessTOFRisingEdge"]);
			CollectThicknessTOFFallingEdge = bool.Parse(cfg["CollectThicknessTOFFallingEdge"]);
		}
		#endregion
	}
}
