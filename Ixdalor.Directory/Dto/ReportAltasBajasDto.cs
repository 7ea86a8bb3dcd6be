/*
 * One report row with a person's three name parts, an association name and an operation date.
 */
using Domain.Ixdalor.Directory.Entities;
using System;

namespace Ixdalor.Directory.Dto
{
    public class ReportAltasBajasDto
    {
        public String Name { get; set; }

        public String SecondName1 { get; set; }

        public String SecondName2 { get; set; }

        public String AssociationName { get; set; }  

        /// <summary>
        /// The date is non-nullable, so a row that never sets it reads DateTime.MinValue.
        /// </summary>
        public DateTime OperationDAte { get; set; }
    }
}
