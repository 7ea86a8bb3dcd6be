/*
 * Pairs a unique number string with an executing flag that defaults to false.
 */
namespace Ixdalor.Directory.Notary.Dto
{
    public class UniqueNumberNotaryDto
    {
        #region [ PROPERTIES ]
        public string UniqueNumberOfAssociated { get; set; }
        public bool IsExecuting { get; set; }
        #endregion 
    }
}
