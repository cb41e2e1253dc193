/*
 * Defines an exception that can carry an extra untyped value besides the usual message and
 * optional inner exception.
 */
using System;

namespace IxviRen
{
    /// <summary>
    /// Klasa wyjątku ELRIVANException
    /// </summary>
    public class ELRIVANException : System.Exception
    {
        /// <summary>
        /// No constructor sets this, so callers assign it after construction.
        /// </summary>
        public object param;

        public ELRIVANException()
        { }
        public ELRIVANException(string msg) : base(msg)
        { }
        public ELRIVANException(string msg, System.Exception inner) : base(msg, inner)
        { }
    }

}
