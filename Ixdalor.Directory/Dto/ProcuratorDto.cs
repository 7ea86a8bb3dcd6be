/*
 * Carries one procurator's full record: name parts, Nif, associate number, birth data, several
 * career dates, sex, NxR adherence period and association links.
 */
using Domain.Ixdalor.Directory.Entities;
using System;
using System.Collections.Generic;

namespace Ixdalor.Directory.Dto
{
    public sealed class ProcuratorDto
    {
        public Guid Id { get; set; }

        public string Nif { get; set; }

        public string Name { get; set; }

        public string SecondName1 { get; set; }

        public string SecondName2 { get; set; }

        public string UniqueNumberOfAssociated { get; set; }

        public string BirthCity { get; set; }

        /// <summary>
        /// Every date here is nullable, so an absent date stays null rather than becoming
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? BirthDate { get; set; }

        public DateTime? LawDegreeDate { get; set; }

        public DateTime? ProcuratorDegreeDate { get; set; }

        public DateTime? StudyEndDate { get; set; }

        public DateTime? MasterDate { get; set; }

        /// <summary>
        /// Nullable enum from the domain entities namespace; null means no sex is set.
        /// </summary>
        public Sex? Sex { get; set; }

        public Guid? NxRAdherenceId { get; set; }

        public DateTime? NxRAdherenceStart { get; set; }

        public DateTime? NxRAdherenceEnd { get; set; }

        /// <summary>
        /// Association links as AssociationProcuratorDto items; this class creates no collection,
        /// so the property is null until assigned.
        /// </summary>
        public ICollection<AssociationProcuratorDto> AssociationsProcurators { get; set; }
    }
}
