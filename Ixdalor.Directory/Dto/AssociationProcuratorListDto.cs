/*
 * Shorter listing view of an association-procurator link, keeping its identifiers, association
 * name, number, registration date and situation code.
 */
namespace Ixdalor.Directory.Dto
{
    using System;

    public sealed class AssociationProcuratorListDto
    {
        public Guid Id { get; set; }

        public Guid AssociationId { get; set; }

        public string AssociationName { get; set; }

        public string NumberOfAssociated { get; set; }

        public DateTime? RegistrationDate { get; set; }

        public int ProcuratorSituation { get; set; }
    }
}
