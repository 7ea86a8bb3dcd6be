/*
 * Holds an operation type's Id and its name in the lower-case property operationName.
 */
using System;

namespace Ixdalor.Directory.Dto
{
    public class OperationTypeDto
    {
        public Guid Id { get; set; }

        public string operationName { get; set; }
    }
}
