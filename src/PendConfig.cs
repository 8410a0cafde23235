/*
 * Parses and produces a configuration string of tagged sections such as <Buttons>1,2</Buttons>,
 * each holding comma-separated short values. The constructor reads Buttons, Leds and FRO in that
 * order. If any of those three tags is missing, it resets every setting to its default and
 * discards sections already parsed. A missing Logging section instead turns logging on. DumpConfig
 * writes all four sections in the same format, so its output can be passed back to the
 * constructor.
 */
using System;

namespace ObneVik
{
    public class PendConfig
    {       
        public const int cButCnt = 7;
        public const int cLEDCnt = 7;
        /// <summary>
        /// These are negative codes reserved for button slots. InitWithDefault writes -100 into
        /// every button entry.
        /// </summary>
        public const int cbfJogLess = -1;
        public const int cbfJogMore = -2;
        public const int cbfJogXLess = -3;
        public const int cbfJogXMore = -4;
        public const int cbfJogYLess = -5;
        public const int cbfJogYMore = -6;
        public const int cbfJogZLess = -7;
        public const int cbfJogZMore = -8;
        public const int cbfEmpty = -100;
        public short[] ButDROs;

        public const int clfJogLess = -1;
        public const int clfJogMore = -2;
        public const int clfJogXLess = -3;
        public const int clfJogXMore = -4;
        public const int clfJogYLess = -5;
        public const int clfJogYMore = -6;
        public const int clfJogZLess = -7;
        public const int clfJogZMore = -8;
        public const int clfEmpty = -100;
        public short[] LedDROs;
        public const int cFROEmpty = -100;
        public const int cFRODefMin = 0;
        public const int cFRODefMax = 100;
        /// <summary>
        /// Logging is kept as a one-element array so parse_string can fill it like the other
        /// sections, and any nonzero value counts as on.
        /// </summary>
        private short[] iLogging = new short[1];
        // 0-номер, 1-мин, 2 - макс
        private short[] iFROData = new short[3] { cFROEmpty, cFRODefMin, cFRODefMax };        

        public short FRONum
        {
            get { return iFROData[0]; }
            set { iFROData[0] = value; }
        }
        public short FROMax
        {
            get { return iFROData[2]; }
            set { iFROData[2] = value; }
        }
        public short FROMin
        {
            get { return iFROData[1]; }
            set { iFROData[1] = value; }
        }
        public bool Logging
        {
            get { return iLogging[0] != 0; }
            set { iLogging[0] = (short)(value ? 1 : 0); }
        }

        public PendConfig(string CfgStr)
        {
            string s;

            // Buttons
            ButDROs = new short[PendConfig.cButCnt];
            LedDROs = new short[PendConfig.cLEDCnt];
           
            s = string_between_tags(CfgStr, "<Buttons>");
            if (s == null)
            {
                InitWithDefault();
                return;
            }
            // The return value is ignored, so a bad number stops parsing of that section and
            // leaves its remaining slots at zero or their earlier values.
            parse_string(s, ButDROs);
            s = string_between_tags(CfgStr, "<Leds>");
            if (s == null)
            {
                InitWithDefault();
                return;
            }
            else
            {
                parse_string(s, LedDROs);
            }

            s = string_between_tags(CfgStr, "<FRO>");
            if (s == null)
            {
                InitWithDefault();
                return;
            }
            parse_string(s, iFROData);            

            s = string_between_tags(CfgStr, "<Logging>");
            if (s == null)
            {
                // Buttons, Leds and FRO are already parsed at this point, so only the logging flag
                // is set here.
                iLogging[0] = 1;
                return;
            }
            parse_string(s, iLogging);
        }

        // Инициализация Default-ом
        private void InitWithDefault()
        {
            for (int i = 0; i < cButCnt; i++)
                ButDROs[i] = cbfEmpty;
            for (int i = 0; i < cLEDCnt; i++)
                LedDROs[i] = clfEmpty;
            iFROData[0] = cFROEmpty;
            iFROData[1] = cFRODefMin;
            iFROData[2] = cFRODefMax;
            
            iLogging[0] = 0;
        }
        // Парсим
        private bool parse_string(string s, short[] ns)
        {
            int si = 0, smin = 0;
            // The loop stops at whichever runs out first, so extra values are dropped and missing
            // ones leave slots untouched. A trailing comma ends the loop because si reaches the
            // end of the string.
            for (int i = 0; i < ns.Length && si < s.Length; i++)
            {
                smin = s.IndexOf(',', si);
                if (smin < 0) smin = s.Length;
                short v;
                // short.TryParse accepts surrounding spaces, so the padded separators from
                // DumpConfig read back. An empty field, as in "1,,2", or a value outside
                // -32768..32767 fails.
                if (!short.TryParse(s.Substring(si, smin - si), out v))
                {
                    return false;
                }
                ns[i] = v;
                si = smin + 1;
            }
            return true;
        }

        // smin - начало, smax-конец (т.е. следующий после)
        private string string_between_tags(string s, string ltag)
        {
            int smin, smax;
            smin = s.IndexOf(ltag);
            if (smin < 0)
                return null;
            // The closing tag is built by inserting "/" after "<". For "<FRO>3,0,100</FRO>", smin
            // is 0 and smax is 12, so the substring from index 5 with length 7 is "3,0,100".
            smax = s.IndexOf(ltag.Insert(1, "/"), smin + ltag.Length);
            if (smax < 0)
                return null;

            return s.Substring(smin + ltag.Length, smax - smin - ltag.Length);
        }
        // Перевод в текст
        public string DumpConfig()
        {
            string s = "";
            s += "<Buttons>" + ButDROs[0].ToString();
            for (int i = 1; i < PendConfig.cButCnt; i++)
                s += ",    " + ButDROs[i].ToString();

            // The ";" and newlines fall outside the tags, so string_between_tags skips them on
            // reading.
            s += "</Buttons>;\n<Leds>" + LedDROs[0].ToString();
            for (int i = 1; i < PendConfig.cLEDCnt; i++)
                s += ",    " + LedDROs[i].ToString();
            s += "</Leds>";

            s += ";\n<FRO>" + iFROData[0].ToString();
            s += ",    " + iFROData[1].ToString();
            s += ",    " + iFROData[2].ToString();
            s += "</FRO>;\n";

            s += "<Logging>" + iLogging[0].ToString();
            s += "</Logging>;";

            return s;
        }
    }
}
