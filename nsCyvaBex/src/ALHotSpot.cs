using System;
using System.Drawing;
using System.Windows.Forms;

namespace nsCyvaBex
{
	/// <summary>
	/// A clickable area of a scope: a gate handle, a measurement cursor or a button. Tag names
	/// what it belongs to (a gate name, "XCursorLeft", "_FFT", ...), HotSpotType what a drag
	/// on it does ("Move", "Resize", "Threshold", "ThresholdMove", "Button").
	/// </summary>
	public class ALHotSpot
	{
		protected string MyTag;
		protected string MyHotSpotType;
		/// <summary>
		/// The object the area belongs to, such as the gate, or null.
		/// </summary>
		protected object MyUserObject;
		protected Rectangle MyHotSpotArea;
		protected Cursor MyCursor;
		protected bool MyDrawRegion;

		public ALHotSpot(string Tag, string HotSpotType, object UserObject, Rectangle HotSpotArea, Cursor HotSpotCursor, bool DrawRegion)
		{
			MyTag = Tag;
			MyHotSpotType = HotSpotType;
			MyUserObject = UserObject;
			MyHotSpotArea = HotSpotArea;
			MyCursor = HotSpotCursor;
			MyDrawRegion = DrawRegion;
		}

		public string Tag
		{
			get{return MyTag;}
		}
		public string HotSpotType
		{
			get{return MyHotSpotType;}
		}
		/// <summary>
		/// The area in control pixels.
		/// </summary>
		public Rectangle HotSpotArea
		{
			get{return MyHotSpotArea;}
		}
		/// <summary>
		/// The mouse cursor shown over the area.
		/// </summary>
		public Cursor Cursor
		{
			get{return MyCursor;}
		}
		/// <summary>
		/// True when the scope outlines the area while gates are edited.
		/// </summary>
		public bool DrawRegion
		{
			get{return MyDrawRegion;}
		}
	}
}
