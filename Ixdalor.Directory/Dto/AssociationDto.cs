/*
 * Holds an association's name, codes, an optional adherence identifier with optional start and end
 * dates, and its addresses and contacts as sequences.
 */
namespace Ixdalor.Directory.Dto
{
    using System;
    using System.Collections.Generic;

    public sealed class AssociationDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string AssociationCode { get; set; }

        public string Cif { get; set; }

        public Guid? NxRAdherenceId { get; set; }

        public DateTime? NxRAdherenceStart { get; set; }

        public DateTime? NxRAdherenceEnd { get; set; }

        /// <summary>
        /// Neither sequence is created here; both are null until assigned.
        /// </summary>
        public IEnumerable<AddressDto> Addresses { get; set; }

        public IEnumerable<ContactDto> Contacts { get; set; }
    }
}
