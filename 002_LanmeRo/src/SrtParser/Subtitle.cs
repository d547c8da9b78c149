using System;

namespace SrtParser
{
	public class Subtitle
	{
		public int SequenceNumber;
		public TimeSpan StartTime;
		public TimeSpan EndTime;
		public string Text;


		/// <summary>
		/// Formats subtitle as its text representation value.
		/// </summary>
		public override string ToString()
		{
			// Text goes on its own line; times print like 00:01:02.5000000.
			return string.Format("Subtitle #{0} ({1} -> {2}):\n{3}", SequenceNumber, StartTime, EndTime, Text);
		}
	}
}
