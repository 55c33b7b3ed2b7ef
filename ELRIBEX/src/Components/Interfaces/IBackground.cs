/*
 * Receives a callback through which the implementer can set a background ImageSource.
 */
using System;
using System.Windows.Media;

namespace ELRIBEX.Components.Interfaces
{
    public interface IBackground
    {
        void OnBackgroundImageLoaded(Action<ImageSource> setBGImage);
    }
}
