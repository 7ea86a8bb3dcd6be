/*
 * Holds one claim as an Id and its ClaimValue string; UserSecurityDto lists these.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public class UserClaimsDto
    {
        public Guid Id { get; set; }

        public string ClaimValue { get; set; }
    }
}
