// Stand-in for PaperPlaneTools RateBox: no store review prompt here; it counts, and logs the prompt it would show.
using UnityEngine;

namespace PaperPlaneTools
{
    public class RateBox
    {
        static RateBox instance;
        public static RateBox Instance { get { return instance ?? (instance = new RateBox()); } }

        int customCounter;

        public void IncrementCustomCounter(int increment) { customCounter += increment; }

        public void Show() { Debug.Log("[RateBox stand-in] prompt: \"Rate this app?\" (Rate / Remind me later / Never), custom counter " + customCounter); }

        public void ClearStatistics() { customCounter = 0; }
    }
}
