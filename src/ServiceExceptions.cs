/*
 * Defines service exceptions that separate the text shown to the user (the base Message) from a
 * detail string kept in systemMessage. Most subclasses pass a fixed Dutch user message to the base
 * and forward the caller's argument as the detail. The base constructors then prefix that detail
 * with the runtime type name, so each instance records its concrete class alongside the detail.
 */
using System;
namespace GaltaRo.Shared
{
    public class ServiceException : Exception
    {
        /// <summary>
        /// Holds the runtime type name plus a detail text, e.g.
        /// "GaltaRo.Shared.InvalidCredentialsException:401". Base Message stays the user-facing
        /// text, so the two never mix.
        /// </summary>
        protected string systemMessage = "";

        public ServiceException(string message) : base(message)
        {
            // GetType() in a base constructor returns the most-derived runtime type, so a
            // ServiceErrorResponseException records
            // "GaltaRo.Shared.ServiceErrorResponseException:" plus the message, not the base class
            // name.
            systemMessage = GetType().ToString() + ":" + message;
        }

        /// <summary>
        /// Subclasses use this form to pass fixed user text as message and their caller's argument
        /// as systemMsg.
        /// </summary>
        public ServiceException(string message, string systemMsg) : base(message)
        {
            systemMessage = GetType().ToString() + ":" + systemMsg;
        }
    }

    public class UnknownResponseException : ServiceException
    {
        public UnknownResponseException(string message) : base("Ongeldige reactie van de server. Probeer het later opnieuw.", message)
        {
        }
    }

    public class ServiceErrorResponseException : ServiceException
    {
        /// <summary>
        /// The caller's text becomes both the shown Message and the detail.
        /// </summary>
        public ServiceErrorResponseException(string message) : base(message)
        {
        }
    }

    public class InvalidCredentialsException : ServiceException
    {
        public InvalidCredentialsException(string message) : base("Inlogcode is ongeldig.", message)
        {
        }
    }

    public class TokenExpiredException : ServiceException
    {
        public TokenExpiredException(string message) : base("Bedrijfsuitje is afgesloten, uw kunt alleen nog de foto's bekijken.", message)
        {
        }
    }

    public class ServiceEndPointNotFoundException : ServiceException
    {
        public ServiceEndPointNotFoundException(string message) : base("Er is een ongeldige verbinding gemaakt met de server. Probeer het later opnieuw.", message)
        {
        }
    }

    public class ServiceUnavailableException : ServiceException
    {
        public ServiceUnavailableException(string message) : base("Geen verbinding met de GaltaRo server beschikbaar. Probeer het later opnieuw.", message)
        {
        }
    }

    public class NetworkRechableException : ServiceException
    {
        /// <summary>
        /// Without an argument, the detail repeats the user-facing text after the type prefix.
        /// </summary>
        public NetworkRechableException() : base("Om gebruik te kunnen maken van GaltaRo heeft u internet verbinding nodig.")
        {
        }

        public NetworkRechableException(string message) : base("Om gebruik te kunnen maken van GaltaRo heeft u een internet verbinding nodig.", message)
        {
        }
    }
}
