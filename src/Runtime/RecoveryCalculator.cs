/*
 * Gives the crafting recovery divisor: 1 with full recycling enabled, else the original 2.
 */
using FullRecycle.Configuration;

namespace FullRecycle.Runtime
{
    internal static class RecoveryCalculator
    {
        internal static int GetCraftingRecoveryDivisor()
        {
            return ConfigManager.Enabled ? 1 : 2;
        }
    }
}
