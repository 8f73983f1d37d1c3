/*
 * Carries five 64-bit counters for CIF processing outcomes (passed, technical, conditional and
 * partial errors, plus an all-errors total), each a plain read/write property over a private
 * field.
 */
namespace DORDANOR.Selridex.Model.StoredProcedures.Model
{
    public class CIFDebiturModel
    {
        /// <summary>
        /// Each counter reads zero until a caller sets it.
        /// </summary>
        private long totalCIFPassed;
        private long totalCIFErrorTechnical;
        private long totalCIFErrorConditional;
        private long totalCIFErrorInPartial;
        private long totalAllCIFError;
        public long TotalCIFPassed
        {
            get
            {
                return totalCIFPassed;
            }
            set
            {
                totalCIFPassed = value;
            }
        }

        public long TotalCIFErrorTechnical
        {
            get
            {
                return totalCIFErrorTechnical;
            }
            set
            {
                totalCIFErrorTechnical = value;
            }
        }

        public long TotalCIFErrorConditional
        {
            get
            {
                return totalCIFErrorConditional;
            }
            set
            {
                totalCIFErrorConditional = value;
            }
        }

        public long TotalCIFErrorInPartial
        {
            get
            {
                return totalCIFErrorInPartial;
            }
            set
            {
                totalCIFErrorInPartial = value;
            }
        }

        /// <summary>
        /// Stored independently: neither this setter nor the other error properties keep it equal
        /// to the sum of the technical, conditional and partial counts, so whoever fills the model
        /// must set it explicitly.
        /// </summary>
        public long TotalAllCIFError
        {
            get
            {
                return totalAllCIFError;
            }
            set
            {
                totalAllCIFError = value;
            }
        }
    }
}
