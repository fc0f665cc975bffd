/*
 * Wraps an event and records every subscribed handler in a list, so Clear can detach them all
 * without each subscriber unsubscribing.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class DocumentEvent<T>
    {
        public DocumentEvent()
        {
            realEvent = null;
        }
        private event EventHandler<T> realEvent;
        public event EventHandler<T> OnSubscribe
        {
            add 
            {
                realEvent += value;
                // Each add appends to the list, so a handler added twice is listed twice.
                _delegates.Add(value);
            }
            remove 
            {
                realEvent -= value;
                _delegates.Remove(value);
            }
        }

        public void Update(object sender,T  e)
        {
            // Does nothing when no handler is attached.
            realEvent?.Invoke(sender,e);

        }

        public void Clear()
        {
            // Removes each recorded delegate once from realEvent, then empties the list.
            foreach (var d in _delegates)
            {
                if (realEvent != null)
                    realEvent -= d;
            }
            _delegates.Clear();
        }

        List<EventHandler<T>> _delegates = new List<EventHandler<T>>();
    }
}
