/*
 * Describes a user by name parts, Nif, active flag, one association and any number of roles.
 */
using System;
using System.Collections.Generic;

namespace Ixdalor.Directory.Dto
{
    public sealed class UserDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string SecondName1 { get; set; }

        public string SecondName2 { get; set; }
        
        public string Nif { get; set; }

        public Boolean IsActive { get; set; }

        /// <summary>
        /// The association and the roles are Id and Name pairs of type DropDownListDto; Role is
        /// null until assigned.
        /// </summary>
        public DropDownListDto Association { get; set; }

        public IEnumerable<DropDownListDto> Role { get; set; }
    }
}
