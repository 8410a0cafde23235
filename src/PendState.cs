/*
 * Holds one set of received button, axis, encoder, velocity and feed-rate-override values together
 * with the time they were received. Clone copies every field into a new instance.
 */
using System;

namespace ObneVik
{	
	public class PendState
	{
		// States
		public UInt32	ButPressed;
		public UInt32	ButActive;
        public UInt32 ActiveAxis;
        public Int32 EncPos;
        public UInt32 EndVel;
        public UInt32 FeedRateOverride;
        public DateTime RecvTime;

        /// <summary>
        /// Returns object, so callers must cast back to PendState.
        /// </summary>
        public object Clone()
        {
            // Every field is a value type, so the copy shares no state with the original.
            PendState ret = new PendState();
            ret.ActiveAxis = this.ActiveAxis;
            ret.ButPressed = this.ButPressed;
            ret.EncPos = this.EncPos;
            ret.EndVel = this.EndVel;
            ret.FeedRateOverride = this.FeedRateOverride;
            ret.ButActive = this.ButActive;
            ret.RecvTime = this.RecvTime;

            return ret;
        }
	}
}
