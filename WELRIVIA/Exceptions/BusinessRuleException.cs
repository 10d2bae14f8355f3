/*
 * Exception that FileHelper throws, with a localized message, when one of its file writes or
 * deletes fails.
 */
using System;

namespace WELRIVIA.Exceptions
{
    [Serializable]
    public class BusinessRuleException : Exception
    {
        public BusinessRuleException()
        { }

        public BusinessRuleException(string message)
            : base(message)
        { }
    }
}
