/*
 * Holds a city's Id, Name and Code; only code inside this class can set Name.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class CityDto
    {
        public Guid Id { get; set; }

        public string Name { get; private set; }

        public string Code { get; set; }
    }
}
