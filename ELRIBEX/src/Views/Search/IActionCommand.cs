using System.Windows.Media;

namespace ELRIBEX.Views.Search
{
    /// <summary>
    /// A search command. Its Id identifies it, its Name is the text shown in the UI, and the
    /// remaining members are optional display extras.
    /// </summary>
    public interface IActionCommand
    {
        /// <summary>
        /// Diese Methode starten den Command
        /// </summary>
        /// <param name="param"></param>
        void Do(params object[] param);

        /// <summary>
        /// ID dieses Commands ( Z.B. 'add'store'notsave' [Benötigt]
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Dieser Text wird in der UI angezeigt. ( Z. B. 'Musik Speichern' [Benötigt]
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Wenn vorhanden, Zeigt diese Option den Künstler dieses Commands an. [optional]
        /// </summary>
        string ArtistName { get; }

        /// <summary>
        /// Wenn überschrieben, kann eine Farbe gesetzt werden, das das Image und oder die border in dieser Farbe anzeigt. [Optional]
        /// </summary>
        Color MusicDomColor { get; }

        /// <summary>
        /// Wenn vorhanden, ein Bild was im Titelbild anstatt des Albums camer angezeigt wird. [Optional]
        /// </summary>
        ImageSource BackgroundImageSource { get; }
    }
}
