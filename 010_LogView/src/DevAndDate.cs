/*
 * Pairs an untyped device object with a date, which defaults to the current local time unless the
 * two-argument constructor supplies one.
 */
using System;

namespace LogView
{
	#region Private class - DevAndDate
	class DevAndDate								// Combination of device and date
	{
		public object device;
		public DateTime date;
		public DevAndDate() { device = null; date = DateTime.Now; }
		public DevAndDate( object O ) : this() { device = O; }
		public DevAndDate( object O, DateTime d ) : this() { device = O; date = d; }
	}
	#endregion
}
