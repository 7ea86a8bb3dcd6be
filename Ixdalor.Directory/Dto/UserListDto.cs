/*
 * Flat user row for lists, with Id, first name, Nif, two second names and an active flag.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public sealed class UserListDto
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }

        public string Nif { get; set; }

        public String SecondName1 { get; set; }

        public String SecondName2 { get; set; }

        public Boolean Active { get; set; }
    }
}
