using System;

namespace ELRIBEX.Components.Services
{
    /// <summary>
    /// A subscriber that is updated on a schedule. GetNextUpdateTime is asked, with the current
    /// time, for the moment the next Update is due.
    /// </summary>
    public interface ITimeAwareSubscriber
    {
        /// <summary>
        /// Gibt die Zeit eines Events an, der Aufgerufen werden sollte, damit die Methode <see cref="Update"/> ohne Verzögerung aufgerufen wird. Diese Methode wird generell aufgerufen nachdem die <see cref="Update"/> aufgerufen wird.
        /// Beispiele: MusicTimeSpanValidator, welche prüft, ob die Zeitspanne in dem ein Musikstück gespielt wurde Gültig ist.
        /// </summary>
        /// <returns></returns>
        public DateTime GetNextUpdateTime(DateTime now);
        public void Update();
    }
}
