/*
 * Writes a text log that starts with a caller-supplied header, followed by free-form strings,
 * state records and control records. Each state or control record ends with the milliseconds since
 * the previous such record.
 */
using System;
using System.IO;

namespace ObneVik
{
	// Utils
	public class Logger
	{
		private StreamWriter       Log;
		/// <summary>
		/// This is static, so every Logger instance shares one baseline, and creating a second
		/// logger restarts the first one's elapsed time.
		/// </summary>
		private static DateTime    LastTime;


		public Logger (string FileName, string aFileHeader)
		{
			Log = new StreamWriter(FileName + ".txt");
			Log.AutoFlush = true; // Flush the buffer after EACH call to Write
			Log.WriteLine (aFileHeader);

            LastTime = DateTime.Now;
		}
		public void Close()
		{
			Log.Close ();
		}
		public void AddString (string a_string)
		{
			try {
				Log.WriteLine(a_string);
			} catch {}
			
		}
		public void LogPendState (PendState S)
		{
            DateTime time = DateTime.Now;
            // Ticks are 100 ns, so dividing by 10000 gives milliseconds; for example, 250000 ticks
            // gives 25.0.
            double time_diff = (time.Ticks - LastTime.Ticks) / 10000.0;

             Log.WriteLine(string.Format("{0}:{1}:{2};\t{3};\t{4}\t{5};\t{6};\t{7};\t{8};\t{9}",
                S.RecvTime.Minute, S.RecvTime.Second, S.RecvTime.Millisecond,
                S.ActiveAxis, S.FeedRateOverride, S.EncPos, S.EndVel, S.ButPressed, S.ButActive, time_diff));
            LastTime = DateTime.Now;
        }
        public void LogControl(UInt32 Leds, UInt32 ButClear)
        {
            DateTime time = DateTime.Now;
            double time_diff = (time.Ticks - LastTime.Ticks) / 10000.0;

            Log.WriteLine(string.Format("Leds= {0}; BCM= {1}; t= {2}", Leds, ButClear, time_diff));
            LastTime = DateTime.Now;
        }
	}
}
