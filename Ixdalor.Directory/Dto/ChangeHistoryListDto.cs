/*
 * One change-history row for listings: the user, their association name, the creation time and the
 * operation name.
 */
namespace Ixdalor.Directory.Dto
{
    using System;

    public sealed class ChangeHistoryListDto
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }

        public string UserAssociationName { get; set; }

        /// <summary>
        /// Not nullable, so every row carries a date.
        /// </summary>
        public DateTime RecordCreationDate { get; set; }

        public string OperationName { get; set; }
    }
}
