/*
 * Version stages; Alpha is zero and thus the default value.
 */
namespace ELRIBEX.Components.Scripts.UpdateSc
{
    public enum VersionStage
    {
        Alpha,
        Beta,
        Release,
        Test,
        Custom
    }
}
