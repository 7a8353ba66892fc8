/*
 * Parameterless exception with no added members, recognised only by its type.
 */
using System;

namespace Prirovo.Models
{
    public class NoFreeVisitAvailableException : Exception
    {
        public NoFreeVisitAvailableException()
        {
        }
    }
}
