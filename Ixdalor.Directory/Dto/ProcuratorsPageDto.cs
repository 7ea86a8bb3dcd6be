/*
 * Bundles one list of procurator list entries with a HasNext flag.
 */
using System.Collections.Generic;

namespace Ixdalor.Directory.Dto
{
    public class ProcuratorsPageDto
    {
        public List<ProcuratorListDto> Procurators { get; set; }

        public bool HasNext { get; set; }
    }
}
