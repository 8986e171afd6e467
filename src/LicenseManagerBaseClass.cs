namespace VdcDorvavia
{
    using System;
    /// <summary>
    /// Base class for license management
    /// </summary>
    public class LicenseManagerBaseClass
    {
        /// <summary>
        /// Event when there is change in saved kakes
        /// </summary>
        public event EventHandler OnKakeStateUpdated;


        /// <summary>
        /// Features from kake
        /// </summary>
        [Flags]
        public enum Features
        {
            Sketching    = 1,
            Collaboration= 2,
            FiveD        = 4,
            Import       = 8,
            Export       = 16,
            Modeler      = 32,
            ClashDetection=64,
            Save         = 128,
            SaveAs       = 256,
            NewProject   = 512,
            EditAttributes=1024,
        }

        /// <summary>
        /// Main level VDC applications for kake licensing
        /// </summary>
        [Flags]
        public enum kMainApplication
        {
            /// <summary>
            /// Flag values are combined with OR and tested with HasFlag, so a larger tier must
            /// contain every bit of the smaller tiers it covers.
            /// </summary>
            NONE = 0,
            SKETCH = 921,
            /// <summary>
            /// EXPLORER includes every bit of MODELER's complement within DESIGN; DESIGN 2046 =
            /// EXPLORER 2014 | MODELER 32.
            /// </summary>
            EXPLORER = 2014, // 921 + 1093            
            MODELER = 32,
            DESIGN = 2046, // 921 + 1093 + 32
            COLLABORATION = 130
        }

        /// <summary>
        /// Send license status update event.
        /// </summary>
        public void LicenseStateUpdated()
        {
            if (this.OnKakeStateUpdated != null)
            {
                // Raised with no sender and no arguments; handlers must not depend on either.
                this.OnKakeStateUpdated(null,null);
            }
        }


        /// <summary>
        /// Check if manager has valid kake for current application
        /// </summary>
        /// <returns>true if there is valid license</returns>
        public virtual bool IsValid()
        {
            return false;
        }

        /// <summary>
        /// Check if manager is licensed with a valid kake to requested feature
        /// </summary>
        /// <param name="feature"></param>
        /// <returns>true if there is valid license with requested feature</returns>
        public virtual bool IsValid(Features feature)
        {
            
            return false;
        }
    }
}
