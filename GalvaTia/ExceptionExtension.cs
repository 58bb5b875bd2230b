/*
 * Turns exceptions from network calls into DataException results. RemoteException carries the HTTP
 * status of a rejected response. ReturnDataException picks an error kind and an Italian user
 * message from the exception's runtime type and wraps them in an Outcome, so callers inspect a
 * result instead of catching.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalvaTia
{
    /// <summary>
    /// User-facing texts for the no-connection case; ExceptionExtension and LoginRemote both build
    /// their message as this title followed by the message text.
    /// </summary>
    public static class GenericExceptionErrors
    {
        public static string DeviceInternetConnectionErrorTitle = "Ops! ";
        public static string DeviceInternetConnectionErrorMessage = "La connessione ad internet non sembra essere attiva sul tuo dispositivo.";
    }

    public class RemoteException : Exception
    {
        /// <summary>
        /// Public field behind StatusCode; both expose the same HTTP code.
        /// </summary>
        public int StatusCodeException;

        protected RemoteException() : base() { }

        /// <summary>
        /// Used when there is no reason phrase; for example, code 404 gives the message "Error code
        /// 404".
        /// </summary>
        public RemoteException(int code) : base(string.Format("Error code {0}", code))
        {
            StatusCodeException = code;
        }

        public RemoteException(int code, string message) : base(message)
        {
            StatusCodeException = code;
        }

        public RemoteException(int code, string message, Exception innerException) : base(message, innerException)
        {
            StatusCodeException = code;
        }

        public int StatusCode
        {
            get { return StatusCodeException; }
        }

    }

    public static class ExceptionExtension
    {
        public static Outcome<T, DataException> ReturnDataException<T>(this Exception e)
        {
            InternetConnectionException exInternet;
            Type type = e.GetType();

            // Types are matched exactly, but for JsonException and its subclasses, so a subclass of
            // any other listed exception falls through to the final generic branch.
            if (type == typeof(HttpRequestException))
            {
                exInternet = new InternetConnectionException(GenericExceptionErrors.DeviceInternetConnectionErrorMessage);
                // The shown message is the title followed by the connection text taken from the
                // InternetConnectionException.
                return new Outcome<T, DataException>(new DataException(DataException.Types.nointernet, GenericExceptionErrors.DeviceInternetConnectionErrorTitle + exInternet.Message, exInternet));
            }
            else if (type == typeof(RemoteException))
            {
                return new Outcome<T, DataException>(DataException.FromRemoteException((RemoteException)e));
            }
            else if (type == typeof(NullReferenceException))
            {
                return new Outcome<T, DataException>(new DataException(DataException.Types.invalidData, "Errore dati errati"));
            }
            else if (e is JsonException)
            {
                return new Outcome<T, DataException>(new DataException(DataException.Types.invalidData, "Errore dati"));
            }
            else if (type == typeof(TimeoutException))
            {
                return new Outcome<T, DataException>(new DataException(DataException.Types.timedOut, "Errore di connessione (timed out)"));
            }
            else if (type == typeof(TaskCanceledException))
            {
                // Only the exact TaskCanceledException type lands here; a plain
                // OperationCanceledException falls through to the generic branch.
                return new Outcome<T, DataException>(new DataException(DataException.Types.canceled, "Operazione cancellata"));
            }
            else if (type.FullName == "Java.Net.SocketTimeoutException")
            {
                return new Outcome<T, DataException>(new DataException(DataException.Types.generic, "Errore di connessione"));

            }
            else if (type.FullName == "Java.Net.SocketException")
            {
                // A socket exception is reported as a cancelled request, not as a connection
                // error.
                return new Outcome<T, DataException>(new DataException(DataException.Types.canceled, "Richiesta cancellata"));

            }
            else if (type.FullName == "Java.Net.ProtocolException")
            {
                return new Outcome<T, DataException>(null as DataException); // l'errore ProtocolException a volte viene segnalato anche se la chiamata riesce comunque correttamente
            }
            else
            {
                // Any other type, such as an ArgumentNullException from a null input, ends up as a
                // generic connection error.
                return new Outcome<T, DataException>(new DataException(DataException.Types.generic, "Errore di connessione"));
            }
        }

    }
}
