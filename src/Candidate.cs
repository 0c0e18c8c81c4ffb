/*
 * Holds one access point's values as public fields; per the tests, CandidateToJson writes each one
 * as a quoted string, with booleans as True or False.
 */
namespace KAPSApi
{
    /// <summary>
    /// One access point, as MAIN.CandidateToJson writes it.
    /// </summary>
    class Candidate
    {
        public string ssid;
        public string bssid;
        public int channel;
        public string band;
        public bool auto;
        public string cat;
        /// <summary>
        /// Written under the JSON key class.
        /// </summary>
        public string classStr;
        public string channelwidths;
        public int load;
        public int lq;
        public string security;
        public int score;
        public bool mumimo;
        public bool scanned;
        public bool corporate;
        public int coint;
        public int ano;
        public bool hasinternet;
    }
}
