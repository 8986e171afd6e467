namespace VdcDorvavia.Properties
{
    using System.Resources;

    /// <summary>
    /// Reads the string resources of Resources.resx
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("VdcDorvavia.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// RSA public key, in XML form, that verifies the signature of every licence entry
        /// </summary>
        internal static string Public_Key
        {
            get { return resourceManager.GetString("Public_Key"); }
        }
    }
}
