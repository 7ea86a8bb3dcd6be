/*
 * Groups a user's Id with the Id and name of the user's association and the user's claims as
 * UserClaimsDto items.
 */
using System;
using System.Collections.Generic;

namespace Ixdalor.Directory.Dto
{
    public class UserSecurityDto
    {
        public Guid Id { get; set; }

        public Guid AssociationId { get; set; }

        public String AssociationName { get; set; }

        public List<UserClaimsDto> Claims { get; set; }
    }
}
