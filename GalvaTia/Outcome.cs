using System;

namespace GalvaTia
{
    /// <summary>
    /// Result of an operation: either a success carrying its element, or an error carrying its
    /// exception.
    /// </summary>
    public class Outcome<T, E> where E : Exception
    {
        public Outcome(T element)
        {
            Event = OutcomeEvents.success;
            Element = element;
        }

        public Outcome(E error)
        {
            Event = OutcomeEvents.error;
            Error = error;
        }

        public OutcomeEvents Event { get; }

        public T Element { get; }

        public E Error { get; }
    }
}
