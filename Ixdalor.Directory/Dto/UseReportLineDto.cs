/*
 * One usage report line with a person's three name parts, an association name and a date.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public class UseReportLineDto
    {
        public String FirstName { get; set; }

        public String SecondName1 { get; set; }

        public String SecondName2 { get; set; }

        /// <summary>
        /// The date is non-nullable; if it is never set it reads DateTime.MinValue.
        /// </summary>
        public DateTime Date { get; set; }

        public String AssociationName { get; set; }
    }
}
