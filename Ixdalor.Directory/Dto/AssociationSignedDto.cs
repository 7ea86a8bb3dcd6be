
/*
 * Pairs an association object with a string of signed data.
 */
namespace Ixdalor.Directory.Dto
{
    public class AssociationSignedDto
    {
        #region [ PROPERTIES ]
        public AssociationDto Association { get; set; }
        public string SignedData { get; set; }
        #endregion
    } 
}
