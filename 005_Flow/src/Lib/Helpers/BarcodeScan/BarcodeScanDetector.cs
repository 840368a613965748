using System;
using System.Text.RegularExpressions;

namespace Flow.Lib.Helpers.BarcodeScan
{
    public class BarcodeScanDetector
    {
        private string _initiationSequence;
        private string _terminationSequence;
        private string _scanKeyPattern;
        /// <summary>
        /// This holds only the most recent MaxLength characters typed.
        /// </summary>
        public string InputBuffer { get; private set; }

        public readonly Int32 ScanValueStartIndex;
        public readonly Int32 ScanValueLength;
        public readonly Int32 MaxLength;
        /// <summary>
        /// A null scanValueLength becomes 0, which turns detection off entirely.
        /// </summary>
        public BarcodeScanDetector(string initiationSequence, string terminationSequence, Int32? scanValueLength)
        {
            InputBuffer = "";
            //if null, just assume they dont want it checked.
            _initiationSequence = (initiationSequence == null) ? "" : initiationSequence;
            _terminationSequence = (terminationSequence == null) ? "": terminationSequence;
            //if the termination sequences ends with a carriage return, we need to make sure we are not also
            //checking for the newline
            Int32 indexOfCarriageReturn = _terminationSequence.IndexOf(((char)13).ToString());
            if (indexOfCarriageReturn > -1)
            {
                // Keeps everything up to and including the first carriage return, so a trailing
                // newline after it is never required. For example, "\r\n" becomes "\r".
                _terminationSequence = _terminationSequence.Left(indexOfCarriageReturn + 1);
            }

            ScanValueStartIndex = _initiationSequence.Length;
            ScanValueLength = (scanValueLength.HasValue) ? scanValueLength.Value : 0;

            // The pattern is anchored at both ends and the sequences are escaped, so a match needs
            // exactly ScanValueLength alphanumerics between the literal sequences.
            _scanKeyPattern = "^" + Regex.Escape(_initiationSequence) + @"[0-9a-zA-Z]{" + ScanValueLength.ToString() + @"}" + Regex.Escape(_terminationSequence) + "$";

            _scanKeyRegEx = new Regex(_scanKeyPattern);
            
            // Example: initiation "~", length 8 and termination "\r" give a MaxLength of 10.
            MaxLength = ScanValueStartIndex + ScanValueLength + _terminationSequence.Length;
        }
        private Regex _scanKeyRegEx;
        /// <summary>
        /// takes a string of input text from a keyboard and returns the
        /// value of the scan if the scan is discovered, null if not.
        /// If a scan is detected, the input buffer is cleared
        /// </summary>
        /// <param name="inputText"></param>
        /// <returns></returns>
        public string DetectScan(string inputText)
        {
            if (ScanValueLength == 0)//they dont care about searching for a string
            {
                return null;
            }
            string result = null;
            // Trimming to MaxLength means the anchored regex only ever tests the latest possible
            // scan window.
            InputBuffer = (InputBuffer + inputText).Right(MaxLength);

            if (_scanKeyRegEx.IsMatch(InputBuffer))
            {
                result = InputBuffer.Substring(ScanValueStartIndex,ScanValueLength);
                InputBuffer = "";
            }

            return result;

        }
    }
}
