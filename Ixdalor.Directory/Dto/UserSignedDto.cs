/*
 * Pairs a UserDto with a string held in SignedData.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public class UserSignedDto
    {
        public UserDto User { get; set; }

        public String SignedData { get; set; }
    }
}
