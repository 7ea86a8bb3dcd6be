/*
 * Describes one procurator for integration: identifier, identification and operation types, names
 * and sex, phones, emails and faxes as string lists, a nested situation object, addresses and the
 * procurator's associations.
 */
namespace Ixdalor.Directory.Integration.Dto
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Every member except UniqueNumberOfAssociated is virtual, so a subclass can override all the
    /// others.
    /// </summary>
    public class ProcuratorIntDto
    {
        public virtual Guid Id { get; set; }

        public string UniqueNumberOfAssociated { get; set; }

        public virtual string IdType { get; set; }

        public virtual string OperationType { get; set; }

        public virtual string Nif { get; set; }

        public virtual string Name { get; set; }

        public virtual string SecondName1 { get; set; }

        public virtual string SecondName2 { get; set; }

        public virtual string Sex { get; set; }

        /// <summary>
        /// These lists are not created here and stay null until assigned.
        /// </summary>
        public virtual List<string> Phones { get; set; }

        public virtual List<string> Emails { get; set; }

        public virtual List<string> Faxes { get; set; }

        public virtual ProcuratorSituationIntDto ProcuratorSituation { get; set; }

        public virtual List<AddressIntDto> Addresses { get; set; }

        public virtual List<AssociationProcuratorIntDto> Associations { get; set; }
    }
}
