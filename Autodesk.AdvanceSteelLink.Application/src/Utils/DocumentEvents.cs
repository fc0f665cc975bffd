/*
 * Static facade over one shared DocumentEvent, so all subscribers in the process share a single
 * handler list that Update fires and Clear empties.
 */
using System;


namespace Autodesk.AdvanceSteelLink.Application.Utils
{
   public static class DocumentEvents
    {
        static DocumentEvent<EventArgs> _docEvent = new DocumentEvent<EventArgs>();

        public static void Update(object sender, EventArgs e)
        {
            _docEvent.Update(sender,e);
        }
        public static void Clear() { _docEvent.Clear();  }
        /// <summary>
        /// Handlers can only leave through Clear, since no unsubscribe member is offered.
        /// </summary>
        public static void Subscribe(EventHandler<EventArgs> handler)  {  _docEvent.OnSubscribe += handler; }
    }
}
