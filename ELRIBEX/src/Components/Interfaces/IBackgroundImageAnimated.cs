namespace ELRIBEX.Components.Interfaces
{
    /// <summary>
    /// Marks a page whose background image the window cross-fades instead of swapping at once.
    /// </summary>
    public interface IBackgroundImageAnimated : IBackground
    {
    }
}
