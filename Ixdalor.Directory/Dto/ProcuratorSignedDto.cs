
/*
 * Carries a procurator record alongside a signed-data string, both plain settable properties.
 */
namespace Ixdalor.Directory.Dto
{
    public class ProcuratorSignedDto
    {
        public ProcuratorDto Procurador { get; set; }

        public string SignedData { get; set; }
    }
}
