/*
 * An exception type with an extra untyped payload field beside the standard message and
 * inner-exception constructors.
 */
using System;

namespace ElraLia
{
    class ElraLiaException : Exception
    {
        /// <summary>
        /// No constructor sets this, so it stays null unless assigned after construction.
        /// </summary>
        public object param;

        public ElraLiaException()
        {
        }

        public ElraLiaException(string msg) : base(msg)
        {
        }

        public ElraLiaException(string msg, Exception inner) : base(msg, inner)
        {
        }        
    }
}
