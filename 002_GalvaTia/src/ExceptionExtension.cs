using System;

namespace GalvaTia
{
    public static class GenericExceptionErrors
    {
        public static string DeviceInternetConnectionErrorTitle = "Ops! ";
        public static string DeviceInternetConnectionErrorMessage = "La connessione ad internet non sembra essere attiva sul tuo dispositivo.";
    }

    public class RemoteException : Exception
    {
        public int StatusCodeException;

        protected RemoteException() : base() { }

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
}
