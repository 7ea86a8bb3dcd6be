/*
 * Pairs an Id with a display Name; UserDto uses it for its association and roles.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class DropDownListDto
    {
        public Guid Id { get; set; }

        public String Name { get; set; }
    }
}
