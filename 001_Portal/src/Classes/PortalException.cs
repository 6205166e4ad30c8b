/*
 * Exception type that carries only a message string.
 */
using System;

namespace Portal.Classes
{
    class PortalException : Exception
    {
        public PortalException(String sMessage) : base(sMessage) { }
    }
}
