/*
 * Carries a StandardError code; the message-only constructor sets Generic, while the code-only one
 * keeps the default message.
 */
using System;

namespace DMCStack.MediaRenderer
{
    public class StandardErrorException : ApplicationException
    {
        public StandardError Error { get; private set; }

        public StandardErrorException(string message)
            : base(message)
        {
            Error = StandardError.Generic;
        }

        public StandardErrorException(StandardError error)
        {
            Error = error;
        }
    }
}
