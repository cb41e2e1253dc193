namespace PD_X_DetSoft
{
    /// <summary>
    /// Carries one poller status or action notice, with the frame that was sent or received.
    /// </summary>
    public class PollerEvent
    {
        public object sender;
        private TePdPollerEvent _eventTyp;
        public pdTls tls;
        private string _beschreibung;

        /// <summary>
        /// Identifizierung des Events
        /// </summary>
        public TePdPollerEvent EventTyp
        {
            get { return _eventTyp; }
        }

        /// <summary>
        /// allgehmeine Beschreibung des Events
        /// </summary>
        public string Beschreibung
        {
            get { return _beschreibung; }
        }

        /// <summary>
        /// Initialisiert eine Ereignismeldung für status/aktion des PdPoller
        /// </summary>
        /// <param name="Sender">Objektquelle</param>
        /// <param name="EventTyp">Ereignistyp</param>
        /// <param name="Tls">Empfangenes/Gesendetes Tls Objekt</param>
        /// <param name="Beschreibung">Allgemeine Beschreibung des Events</param>
        public PollerEvent(object Sender, TePdPollerEvent EventTyp, pdTls Tls, string Beschreibung)
        {
            sender = Sender;
            _eventTyp = EventTyp;
            tls = Tls;
            _beschreibung = Beschreibung;
        }
    }
}
