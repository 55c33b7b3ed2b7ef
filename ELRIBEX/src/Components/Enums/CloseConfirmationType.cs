/*
 * Two close choices; Minimize is zero and thus the default value.
 */
namespace ELRIBEX.Components.Enums
{
    public enum CloseConfirmationType
    {
        Minimize,
        Close
    }
}
