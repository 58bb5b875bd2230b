/*
 * Defines the typed exceptions of data, login, delivery and barcode operations. Each one carries a
 * Types value that callers switch on instead of reading messages. The constructors that take only
 * a type use the enum member's name as the message. DataException and LoginException can also be
 * built from a RemoteException: its HTTP status code picks the type, and the RemoteException is
 * kept as the inner exception.
 */
using System;

namespace GalvaTia
{
    /// <summary>
    /// Error of a data call, typed so that callers can tell a missing connection from bad data.
    /// </summary>
    public class DataException : Exception
    {
        public enum Types
        {
            generic,
            nointernet,
            invalidData,
            timedOut,
            canceled
        }

        /// <summary>
        /// The message is the member's name, so Types.timedOut gives the message "timedOut".
        /// </summary>
        public DataException(Types type) : base(type.ToString())
        {
            Type = type;
        }

        public DataException(Types type, string message) : base(message)
        {
            Type = type;
        }

        public DataException(Types type, string message, Exception innerException) : base(message, innerException)
        {
            Type = type;
        }

        public Types Type { get; }

        public static DataException FromRemoteException(RemoteException e)
        {
            // Only status 408 is told apart. Every other status, including 401 or 500, becomes
            // generic.
            var type = e.StatusCode == 408 ? Types.timedOut : Types.generic;
            return new DataException(type, e.Message, e);
        }
    }

    /// <summary>
    /// Error of a login or token check.
    /// </summary>
    public class LoginException : Exception
    {
        public enum Types
        {
            generic,
            nointernet,
            invalidData,
            invalidUser,
            invalidEndPoint,
            authFailed,
            serverError,
            timedOut
        }

        public LoginException(Types type) : base(type.ToString())
        {
            Type = type;
        }

        public LoginException(Types type, string message) : base(message)
        {
            Type = type;
        }

        public LoginException(Types type, string message, Exception innerException) : base(message, innerException)
        {
            Type = type;
        }

        public Types Type { get; }

        /// <summary>
        /// 401 and 403 are a refused authentication, 404 an endpoint that does not exist, 5xx the
        /// server's own error.
        /// </summary>
        public static LoginException FromRemoteException(RemoteException e, string endpoint = null)
        {
            switch (e.StatusCode)
            {
                case 401:
                case 403:
                    return new LoginException(Types.authFailed, e.Message, e);
                case 404:
                    // For 404 the endpoint, when given, is appended after a space: the message
                    // "Not Found" with endpoint "/login" reads "Not Found /login".
                    return new LoginException(Types.invalidEndPoint, endpoint == null ? e.Message : e.Message + " " + endpoint, e);
                case 408:
                    return new LoginException(Types.timedOut, e.Message, e);
                default:
                    // Any status of 500 or more counts as serverError, so 502 gives serverError. A
                    // status below 500 that is not listed above, such as 0 or 400, gives generic.
                    return new LoginException(e.StatusCode >= 500 ? Types.serverError : Types.generic, e.Message, e);
            }
        }
    }

    /// <summary>
    /// Error of a delivery list download or of a delivery operation.
    /// </summary>
    public class DeliveryException : Exception
    {
        /// <summary>
        /// DeliveryException has no FromRemoteException. Its invalidToken and invalidUser types
        /// make the delivery list interactor log the user out, and canceled makes the presenter
        /// show no message.
        /// </summary>
        public enum Types
        {
            generic,
            nointernet,
            invalidData,
            invalidToken,
            invalidUser,
            noData,
            notEmptySendingQueue,
            canceled
        }

        public DeliveryException(Types type) : base(type.ToString())
        {
            Type = type;
        }

        public DeliveryException(Types type, string message) : base(message)
        {
            Type = type;
        }

        public DeliveryException(Types type, string message, Exception innerException) : base(message, innerException)
        {
            Type = type;
        }

        public Types Type { get; }
    }

    /// <summary>
    /// Error of a scanned barcode that opens no delivery.
    /// </summary>
    public class BarcodeException : Exception
    {
        public enum Types
        {
            generic,
            invalidUser,
            notFound,
            anotherGroup
        }

        public BarcodeException(Types type) : base(type.ToString())
        {
            Type = type;
        }

        public BarcodeException(Types type, string message) : base(message)
        {
            Type = type;
        }

        public BarcodeException(Types type, string message, Exception innerException) : base(message, innerException)
        {
            Type = type;
        }

        public Types Type { get; }
    }

    /// <summary>
    /// The device has no working internet connection.
    /// </summary>
    public class InternetConnectionException : Exception
    {
        /// <summary>
        /// Carries no Types value, only the message.
        /// </summary>
        public InternetConnectionException(string message) : base(message)
        {
        }
    }
}
