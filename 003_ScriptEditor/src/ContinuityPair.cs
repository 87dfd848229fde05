namespace ScriptEditor
{
    /// <summary>
    /// A run of addresses StartAddr..EndAddr. singleFlag keeps a run out of joining; Reset marks a
    /// run that was joined into the next one, and cleared runs carry negative addresses.
    /// </summary>
    public class ContinuityPair
    {
        public bool singleFlag;

        public ContinuityPair(int start, int end, bool single)
        {
            StartAddr = start;
            EndAddr = end;
            singleFlag = single;
        }

        public int StartAddr { get; private set; }

        public int EndAddr { get; private set; }

        public int ContinuityCount
        {
            get { return EndAddr - StartAddr + 1; }
        }

        public void ResetStartAddr(int start)
        {
            StartAddr = start;
        }

        public void Reset()
        {
            StartAddr = -1;
            EndAddr = -1;
        }
    }
}
