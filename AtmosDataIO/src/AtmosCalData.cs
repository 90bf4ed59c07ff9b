using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;

namespace AtmosDataIO
{
    /// <summary>
    /// Container for AtmosCal data
    /// </summary>
    public class AtmosCalData : IAtmosData
    {
        public AtmosCalData()
        {
            Tables = [];
        }

        public List<IAtmosTable> Tables { get; set; }
        /// <summary>
        /// Private setters; only SetRefValue and SetVoi change these. Voi stays null until SetVoi
        /// is called.
        /// </summary>
        public double RefValue { get; private set; }
        public List<int> Voi { get; private set; }
        public void SetRefValue(double refValue)
        {
            RefValue = refValue;
        }
        
        internal void SetVoi(List<int> voi)
        {
            Voi = voi;
        }

        /// <summary>
        /// Finds whether a pipette ID exists amongst one or more AtmosCal tables
        /// </summary>
        public static bool IsPipetteIDPresent(AtmosCalData atmosCalData, string pipetteID)
        {
                foreach (IAtmosTable tableAtmosCal in atmosCalData.Tables)
                {
                    foreach (IAtmosMeasurementRecord measurement in tableAtmosCal.Measurements)
                    {
                        if (measurement != null && measurement.PipetteID == pipetteID)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

        /// <summary>
        /// Contains the mean value of an AtmosCal measurement or series of them
        /// </summary>
        public IAtmosMeasurementRecord CalibAverage { get; set; }
    }
}
