namespace VdcDorvavia
{
    using System;
    /// <summary>
    /// Kake license class that contains all kake information
    /// </summary>
    public class KakeInformation
    {
        /// <summary>
        /// Enum types of kake
        /// </summary>
        public enum KakeTypes
        {
            Single,
            Network,
        }

        /// <summary>
        /// Enum of Kake information expiration method
        /// </summary>
        public enum KakeExpiration
        {
            Permanent,
            TimeLimited,
        }

        /// <summary>
        /// Constructor. Set default Kake values as permanent and active.
        /// </summary>
        public KakeInformation()
        {
            // Defaults make an entry permanent, with ExpirationDate MinValue, so it is never
            // treated as expired and sorts last under KakeInformationComparer.
            Expiration = KakeExpiration.Permanent;
            ExpirationDate = DateTime.MinValue;
            IsActive = true;
        }

        /// <summary>
        /// Customers name
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// customers contact email 
        /// </summary>
        public string ContactEmail { get; set; }

        /// <summary>
        /// Customers address
        /// </summary>
        public string CustomerAddress { get; set; }

        /// <summary>
        /// Name of product for which kake is made for
        /// </summary>
        public string KakeName { get; set; }

        /// <summary>
        /// Is this kake key valid?
        /// </summary>
        public bool IsKakeValid { get; set; }

        /// <summary>
        /// Computer name
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// HostID of computer
        /// </summary>
        public string HostID { get; set; }

        /// <summary>
        /// Serialnumber of computer/Kake?
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Type of Kake. Single or network kake
        /// </summary>
        public KakeTypes KakeType { get; set; }

        /// <summary>
        /// Type of Kake expiration method to use
        /// </summary>
        public KakeExpiration Expiration { get; set; }

        /// <summary>
        /// Kake expiration date
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Number of available kakes
        /// </summary>
        public int NumberOfKakes { get; set; }

        /// <summary>
        /// Latest product version for which this kake is issued.
        /// </summary>
        public int[] MaxVersion { get; set; }

        /// <summary>
        /// Is current kake activated
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// State of kake?
        /// </summary>
        public KakeState KakeState { get; set; }

        /// <summary>
        /// Digital signature of kake validity
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// Kake file location
        /// </summary>
        public string KakeFile { get; set; }

    }
}
