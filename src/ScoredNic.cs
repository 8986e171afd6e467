namespace VdcDorvavia
{
    using System.Net.NetworkInformation;

    /// <summary>
    /// Network adapter with reliability score
    /// </summary>
    public class ScoredNic
    {
        /// <summary>
        /// Constructor. Score starts from zero.
        /// </summary>
        /// <param name="oNic">Network adapter</param>
        public ScoredNic(NetworkInterface oNic)
        {
            // Score starts at 0 and is adjusted only by GetScoredNics. Name is copied so the
            // comparer can sort on it by property name.
            Nic = oNic;
            Name = oNic.Name;
            Scores = 0;
        }

        /// <summary>
        /// Name of network adapter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Network adapter
        /// </summary>
        public NetworkInterface Nic { get; set; }

        /// <summary>
        /// Reliability score of network adapter
        /// </summary>
        public double Scores { get; set; }
    }
}
