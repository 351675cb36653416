// Stand-in for the analytics service (Insights), which can't be had here: events go to the debug
// log only.
using System.Collections.Generic;
using System.Diagnostics;

namespace GaltaRo.Shared
{
    public static class InsightsManager
    {
        public static void Track(string trackIdentifier, Dictionary<string, string> table = null)
        {
            Debug.WriteLine($"Track {trackIdentifier} {(table == null ? "" : string.Join(", ", table))}");
        }
    }
}
