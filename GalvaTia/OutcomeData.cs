/*
 * Packages a data element with how it was obtained: online success, backup success or error. An
 * Outcome<T, E> passed in, directly or as the element, has its success or error state carried
 * over, while the online flag only chooses between the two success kinds.
 */
using System;

namespace GalvaTia
{
    public class OutcomeData<T, E> where E : Exception
    {
        OutcomeDataEvents _event;
        T _element;
        /// <summary>
        /// This stays null for every success; only error paths set it.
        /// </summary>
        E _error = null;

        public OutcomeData(T element, bool online)
        {
            // An element that is itself an Outcome<T, E> is unwrapped, so the stored element is
            // its inner Element; a null element is stored as it is.
            Type elementType = element?.GetType();
            // This is an exact type match, so a subclass of Outcome<T, E> is stored as a plain
            // element.
            if (elementType == typeof(Outcome<T, E>))
            { 
                Outcome<T, E> innerOutcome=element as Outcome<T,E>;
                if(innerOutcome.Event==OutcomeEvents.success)
                {
                    if(online)
                        _event = OutcomeDataEvents.onlineSuccess;
                    else
                        _event = OutcomeDataEvents.backupSuccess;
                }
                else
                {
                    // A failed inner outcome makes this an error whatever online says, yet its
                    // Element is still kept below.
                    _event = OutcomeDataEvents.error;
                    _error = innerOutcome.Error;
                }
                _element= innerOutcome.Element;
            }
            else
            {
                if (online)
                    _event = OutcomeDataEvents.onlineSuccess;
                else
                    _event = OutcomeDataEvents.backupSuccess;
                _element = element;
            }
        }

        public OutcomeData(Outcome<T,E> outcome, bool online)
        {
            if (outcome.Event == OutcomeEvents.success)
            {
                if (online)
                    _event = OutcomeDataEvents.onlineSuccess;
                else
                    _event = OutcomeDataEvents.backupSuccess;
            }
            else
            {
                _event = OutcomeDataEvents.error;
                _error = outcome.Error;
            }
            // Element is copied on both paths, so an error result can still carry data.
            _element = outcome.Element;
        }

        public OutcomeData(E error)
        {
            // Element is left at default(T), e.g. null for a reference type or 0 for int.
            _event = OutcomeDataEvents.error;
            _error = error;
        }

        /// <summary>
        /// Gets typo of event
        /// </summary>
        /// <value></value>
        public OutcomeDataEvents Event
        {
            get { return _event; }
        }

        /// <summary>
        /// Gets data element
        /// </summary>
        /// <value></value>
        public T Element
        {
            get { return _element; }
        }

        /// <summary>
        /// Gets exception type
        /// </summary>
        /// <value></value>
        public E Error
        {
            get { return _error; }
        }
    }
}
