/*
 * Describes the link between one association and one procurator through two required identifiers,
 * with optional state, registration and swear dates, two registration flags, integer situation and
 * state codes, and the addresses and contacts for that link.
 */
namespace Ixdalor.Directory.Dto
{
    using System;
    using System.Collections.Generic;

    public sealed class AssociationProcuratorDto
    {
        public Guid Id { get; set; }

        public Guid AssociationId { get; set; }

        public Guid ProcuratorId { get; set; }

        public string AssociationName { get; set; }

        public DateTime? StateDate { get; set; }

        /// <summary>
        /// Kept as text rather than a number, so its characters pass through exactly as given.
        /// </summary>
        public string NumberOfAssociated { get; set; }

        public DateTime? RegistrationDate { get; set; }

        public DateTime? SwearDate { get; set; }

        public bool RegisterInLexnet { get; set; }

        public bool RegisterInCopyTrans { get; set; }

        public int ProcuratorSituation { get; set; }

        public int ProcuratorState { get; set; }

        /// <summary>
        /// Not created here; both collections are null until a caller assigns them.
        /// </summary>
        public ICollection<AddressDto> Addresses { get; set; }

        public ICollection<ContactDto> Contacts { get; set; }
    }
}
