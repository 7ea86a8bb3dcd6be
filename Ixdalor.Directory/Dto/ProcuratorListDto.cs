/*
 * Shorter procurator row for lists, holding name parts, the associate number and the procurator's
 * associations.
 */
using System;
using System.Collections.Generic;

namespace Ixdalor.Directory.Dto
{
    public sealed class ProcuratorListDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string SecondName1 { get; set; }

        public string SecondName2 { get; set; }

        public string UniqueNumberOfAssociated { get; set; }

        /// <summary>
        /// This class creates no sequence, so the property is null until assigned.
        /// </summary>
        public IEnumerable<AssociationProcuratorListDto> Associations { get; set; }
    }
}
