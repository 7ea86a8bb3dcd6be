/*
 * Groups report lines into three lists, Created, Updated and Deleted, each null until assigned,
 * since none is initialized.
 */
using System.Collections.Generic;

namespace Ixdalor.Directory.Dto
{
    public class UseReportDto
    {
        public List<UseReportLineDto> Created { get; set; }

        public List<UseReportLineDto> Updated { get; set; }

        public List<UseReportLineDto> Deleted { get; set; }
    }
}
