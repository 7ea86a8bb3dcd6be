/*
 * Report row that links a procurator, by id and name parts, to an association, by id and name,
 * with an operation date.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class ReportListDto
    {
        public Guid Id { get; set; }

        public Guid ProcuratorId { get; set; }

        public string ProcuratorName { get; set; }

        public string ProcuratorSecondName1 { get; set; }

        public string ProcuratorSecondName2 { get; set; }

        public Guid AssociationId { get; set; }

        public string AssociationName { get; set; }

        /// <summary>
        /// The date is nullable here, so a row without a date keeps null.
        /// </summary>
        public DateTime? OperationDate { get; set; }
    }
}
