/*
 * A one-method contract, UpdateColors, taking no arguments and returning nothing.
 */
namespace ELRIBEX.Components.MRA_Backend.Types
{
    public interface IUpdateColors
    {
        void UpdateColors();
    }
}
