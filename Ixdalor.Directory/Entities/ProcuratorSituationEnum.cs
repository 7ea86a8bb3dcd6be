namespace Domain.Ixdalor.Directory.Entities
{
    /// <summary>
    /// Whether the procurator exercises the profession (see ProcuratorNotaryDto.IsExecuting).
    /// </summary>
    public enum ProcuratorSituationEnum
    {
        Executing,
        NotExecuting
    }
}
