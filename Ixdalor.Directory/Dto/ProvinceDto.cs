/*
 * Holds a province's Id, Name and Code; only code inside this class can set Name.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class ProvinceDto
    {
        public Guid Id { get; set; }

        public string Name { get; private set; }

        public string Code { get; set; }
    }
}
