/*
 * Holds a way type's Id and its display name, TypeName.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public class WayTypeDto
    {
        public Guid Id { get; set; }

        public string TypeName { get; set; }
    }
}
