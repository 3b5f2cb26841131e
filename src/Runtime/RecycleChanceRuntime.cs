/*
 * Inside an enabled recycle scope the constant 10000 becomes 0.0001, so dividing 2500 by it gives
 * 25,000,000 instead of 0.25.
 */
namespace FullRecycle.Runtime
{
    internal static class RecycleChanceRuntime
    {
        internal static float GetProbabilityDenominator()
        {
            return RecycleContext.IsActive && Configuration.ConfigManager.Enabled
                ? 0.0001f
                : 10000f;
        }
    }
}
