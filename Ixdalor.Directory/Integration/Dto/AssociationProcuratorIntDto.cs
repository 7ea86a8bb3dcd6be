/*
 * Settable record of an association code, a count-like string and two flags.
 */
namespace Ixdalor.Directory.Integration.Dto
{
    public sealed class AssociationProcuratorIntDto
    {
        #region [ PROPERTIES ]            
        public string AssociationCode { get; set; }
        public bool IsUnregistered { get; set; }
        /// <summary>
        /// Stored as text, not parsed.
        /// </summary>
        public string NumberOfAssociated { get; set; }
        public bool IsMain { get; set; }
        #endregion
    } 
}
