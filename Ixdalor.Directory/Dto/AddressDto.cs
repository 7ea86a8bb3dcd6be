/*
 * Carries one address as a flat set of settable properties, pairing optional province and city
 * identifiers with their display names, alongside the separate way, floor, stairway and door
 * parts, a combined full-address text and the contacts tied to the address.
 */
namespace Ixdalor.Directory.Dto
{
    using System;
    using System.Collections.Generic;

    public sealed class AddressDto
    {
        public Guid Id { get; set; }

        public Guid? OwnerId { get; set; }

        public string MailBox { get; set; }

        public Guid? ProvinceId { get; set; }

        public string ProvinceName { get; set; }

        public Guid? CityId { get; set; }

        public string CityName { get; set; }

        public string ZipCode { get; set; }

        public bool IsPublic { get; set; }

        public string WayTypeCode { get; set; }

        public string WayTypeName { get; set; }

        public string Door { get; set; }

        public string Floor { get; set; }

        public string Stairway { get; set; }

        public string WayNumber { get; set; }

        public string WayName { get; set; }

        /// <summary>
        /// Set on its own; nothing here builds it from the separate way, floor, door or city
        /// fields.
        /// </summary>
        public string FullAddress { get; set; }

        /// <summary>
        /// No collection is created here, so this stays null until a caller assigns one.
        /// </summary>
        public ICollection<ContactDto> Contacts { get; set; }
    }
}
