using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace nsCyvaBex
{
	/// <summary>
	/// The hot spots of a scope, each filed under a key (several may share one key, as a gate's
	/// handles do). Where areas overlap, the hot spot nearer the front wins: the first added,
	/// unless BringToFront moved a key's hot spots ahead of the others.
	/// </summary>
	public class ALHotSpots
	{
		protected ArrayList MyKeys = new ArrayList();
		protected ArrayList MyHotSpots = new ArrayList();

		public void AddHotSpot(string Key, ALHotSpot HotSpot)
		{
			MyKeys.Add(Key);
			MyHotSpots.Add(HotSpot);
		}

		public void Clear()
		{
			MyKeys.Clear();
			MyHotSpots.Clear();
		}

		/// <summary>
		/// Moves every hot spot filed under Key ahead of the others, keeping their order among
		/// themselves. A null or unknown key changes nothing.
		/// </summary>
		public void BringToFront(string Key)
		{
			if (Key == null) return;
			ArrayList FrontKeys = new ArrayList();
			ArrayList FrontHotSpots = new ArrayList();
			ArrayList BackKeys = new ArrayList();
			ArrayList BackHotSpots = new ArrayList();
			for (int i = 0; i < MyKeys.Count; i++)
			{
				if (Key.Equals(MyKeys[i]))
				{
					FrontKeys.Add(MyKeys[i]);
					FrontHotSpots.Add(MyHotSpots[i]);
				}
				else
				{
					BackKeys.Add(MyKeys[i]);
					BackHotSpots.Add(MyHotSpots[i]);
				}
			}
			FrontKeys.AddRange(BackKeys);
			FrontHotSpots.AddRange(BackHotSpots);
			MyKeys = FrontKeys;
			MyHotSpots = FrontHotSpots;
		}

		/// <summary>
		/// A copy of the hot spots, front first.
		/// </summary>
		public ALHotSpot[] HotSpots
		{
			get{return (ALHotSpot[])MyHotSpots.ToArray(typeof(ALHotSpot));}
		}

		/// <summary>
		/// The front-most hot spot whose area holds Location, or null.
		/// </summary>
		public ALHotSpot HotSpotAt(Point Location)
		{
			foreach (ALHotSpot HotSpot in MyHotSpots)
			{
				if (HotSpot.HotSpotArea.Contains(Location))
				{
					return HotSpot;
				}
			}
			return null;
		}

		public bool IsHotSpot(Point Location)
		{
			return HotSpotAt(Location) != null;
		}

		/// <summary>
		/// The cursor of the hot spot at Location, or the default cursor where there is none.
		/// </summary>
		public Cursor CursorAt(Point Location)
		{
			ALHotSpot HotSpot = HotSpotAt(Location);
			if (HotSpot == null)
			{
				return Cursors.Default;
			}
			return HotSpot.Cursor;
		}
	}
}
