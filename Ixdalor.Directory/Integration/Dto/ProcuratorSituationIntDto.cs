/*
 * Holds a situation string with start and end dates.
 */
using System;

namespace Ixdalor.Directory.Integration.Dto
{
    public sealed class ProcuratorSituationIntDto
    {
        #region [ PROPERTIES ]
        public string Situation { get; set; }
        /// <summary>
        /// Non-nullable, so unset dates read as DateTime.MinValue.
        /// </summary>
        public DateTime StopExeStartDate { get; set; }
        public DateTime StopExeEndDate { get; set; }
        #endregion
    } 
}
