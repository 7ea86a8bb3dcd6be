/*
 * Holds two strings, the data before and after a change.
 */
namespace Ixdalor.Directory.Dto
{
    public sealed class ChangeHistoryDto
    {
        #region [ PROPERTIES ]
        public string dataBefore { get; set; }
        public string dataAfter { get; set; }
        #endregion
    }
}
