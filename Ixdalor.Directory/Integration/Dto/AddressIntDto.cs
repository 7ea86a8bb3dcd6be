/*
 * Carries an address for integration purely as strings, giving way type, locality, municipality,
 * province and country as codes rather than the identifiers and names that AddressDto uses.
 */
namespace Ixdalor.Directory.Integration.Dto
{
    public sealed class AddressIntDto
    {
        /// <summary>
        /// Has no counterpart in AddressDto.
        /// </summary>
        public string AddressType { get; set; }

        public string WayType { get; set; }

        public string WayName { get; set; }

        public string Floor { get; set; }

        public string Stairway { get; set; }

        public string Door { get; set; }

        public string MailBox { get; set; }

        public string ZipCode { get; set; }

        public string LocalityCode { get; set; }

        public string MunicipalityCode { get; set; }

        public string ProvinceCode { get; set; }

        public string CountryCode { get; set; }

        public string WayNumber { get; set; }
    }
}
