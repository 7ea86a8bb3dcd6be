/*
 * One history entry that records a procurator's situation and state within one association at an
 * operation date.
 */
using Domain.Ixdalor.Directory.Entities;
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class StateHistoryDto
    {

        public Guid Id { get; set; }

        public Guid ProcuratorId { get; set; }

        public Guid AssociationId { get; set; }

        public string AssociationName { get; set; }

        public DateTime? OperationDate { get; set; }

        /// <summary>
        /// Both enum properties are non-nullable, so any value left unset defaults to 0.
        /// </summary>
        public ProcuratorSituationEnum ProcuratorSituation { get; set; }

        public ProcuratorStateEnum ProcuratorState { get; set; }
    }
}
