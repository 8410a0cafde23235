/*
 * Exception for the media layer that carries an ExCases category, and with the first constructor a
 * line number, so callers can branch on Case instead of parsing the message.
 */
using System;

namespace ObneVik
{
    public class EMediaException : Exception
    {
        /// <summary>
        /// DevMediaUDP raises NoDevSelected, Read and Write.
        /// </summary>
        public enum ExCases
        {
            Unknown,
            NoData,
            Enumerate,
            NoDevSelected,
            Configure,
            Closing,
            Read,
            Write,
            Common,
            Closed,
            Open
        };

        private ExCases eCase;
        private int iLine;
        private string sFile;

        public EMediaException(ExCases aCase, int aLine, string aMessage)
            : base(aMessage)
        {
            eCase = aCase;
            iLine = aLine;
        }

        /// <summary>
        /// This form leaves Line at 0.
        /// </summary>
        public EMediaException(string aMessage, ExCases aCase)
            : base(aMessage)
        {
            eCase = aCase;
        }

        public int Line
        {
            get { return iLine; }
        }

        public string File
        {
            get { return sFile; }
        }

        public ExCases Case
        {
            get { return eCase; }
        }
    }
}
