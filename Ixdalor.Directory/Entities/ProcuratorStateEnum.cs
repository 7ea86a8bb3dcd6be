namespace Domain.Ixdalor.Directory.Entities
{
    /// <summary>
    /// Registration of the procurator in an association (altas y bajas).
    /// </summary>
    public enum ProcuratorStateEnum
    {
        Registered,
        Unregistered
    }
}
