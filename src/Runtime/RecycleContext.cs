/*
 * Counts open recycle scopes per thread, so nested scopes stay active until the last one exits.
 * Enter opens a scope only when the request passes, recycling is enabled and the item has a
 * nonzero recycling drop ID. Exit never lowers the count below zero.
 */
using System;

using FullRecycle.Configuration;

namespace FullRecycle.Runtime
{
    internal static class RecycleContext
    {
        [ThreadStatic]
        private static int _depth;

        internal static bool IsActive => _depth > 0;

        internal static bool Enter(bool pass, int itemId)
        {
            if (!pass ||
                !ConfigManager.Enabled ||
                RM.code == null ||
                !RM.code.TryGetItem(itemId, out Item item) ||
                item == null ||
                item.RecyclingDropID == 0)
            {
                return false;
            }

            _depth++;
            return true;
        }

        internal static void Exit()
        {
            if (_depth > 0)
                _depth--;
        }
    }
}
