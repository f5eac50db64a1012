using System;
using System.Drawing;

namespace nsCyvaBex
{
	/// <summary>
	/// The state of one mouse drag on a scope: where it started, where the mouse is now, and the
	/// values the scope captured at the press (view start and length, a gate's start or
	/// threshold, the object being dragged) so each move works from the press plus the total
	/// movement.
	/// </summary>
	public class ALMouseHelper
	{
		/// <summary>
		/// True from the press until the scope ends the drag.
		/// </summary>
		public bool Active = false;
		protected Point MyStartLocation = new Point(0, 0);
		protected Point MyCurrentLocation = new Point(0, 0);
		public decimal UserValue = 0;
		public decimal UserValue2 = 0;
		public decimal UserValue3 = 0;
		public decimal UserValue4 = 0;
		public object UserObject = null;

		/// <summary>
		/// Setting the start also moves the current location there, so a new drag starts with no
		/// movement.
		/// </summary>
		public Point StartLocation
		{
			get{return MyStartLocation;}
			set
			{
				MyStartLocation = value;
				MyCurrentLocation = value;
			}
		}
		public Point CurrentLocation
		{
			get{return MyCurrentLocation;}
			set{MyCurrentLocation = value;}
		}
		/// <summary>
		/// Pixels moved right since the press.
		/// </summary>
		public int DeltaX
		{
			get{return MyCurrentLocation.X - MyStartLocation.X;}
		}
		/// <summary>
		/// Pixels moved down since the press.
		/// </summary>
		public int DeltaY
		{
			get{return MyCurrentLocation.Y - MyStartLocation.Y;}
		}
	}
}
