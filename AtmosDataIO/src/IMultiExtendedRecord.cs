namespace AtmosDataIO
{
    /// <summary>
    /// Interface defining the parameters for Multipipette Extended data
    /// </summary>
    public interface IMultiExtendedRecord : IAtmosMeasurementRecord
    {
        /// <summary>
        /// Combines the full measurement, its derived values, and the per-channel dV and pair
        /// lists.
        /// </summary>
        public Measurement Measurement {  get; }
        public ReadAtmosCalculated Additions { get; }
        public Standard_dV DVxValues { get; }
        /// <summary>
        /// Unlike the other members, this one is settable.
        /// </summary>
        public Extended_Px PxValues { get; set; }


    }
}
