/*
 * IOException subtype that carries only a message, so callers can catch it on its own.
 */
using System.IO;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class InvalidFileTypeException : IOException
    {
        public InvalidFileTypeException(string message) : base(message) { }
    }
}
