/*
 * Carries one contact value with its public flag and its type, plus nullable links to an owner, an
 * address, an association and an association-procurator.
 */
using Domain.Ixdalor.Directory.Entities;
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class ContactDto
    {
        public Guid Id { get; set; }

        public Guid? OwnerId { get; set; }

        public string Value { get; set; }

        public bool IsPublic { get; set; }

        /// <summary>
        /// The type is a nested Id and Name object, ContactTypeDto, declared below.
        /// </summary>
        public ContactTypeDto ContactType { get; set; }

        public Guid? AddressId { get; set; }

        public Guid? AssociationId { get; set; }

        public Guid? AssociationProcuratorId { get; set; }
    }

    public sealed class ContactTypeDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
