/*
 * Two Harmony patches on the decompose table's take-item RPC. The first rewrites the RPC's halving
 * of a crafting requirement amount so the divisor comes from RecoveryCalculator at run time. The
 * second opens a recycle scope around the call, which the drop-chance patches check, and it closes
 * that scope even if the call throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using HarmonyLib;
using Fusion;

using FullRecycle.Runtime;

namespace FullRecycle.Patches
{
    [HarmonyPatch(
        typeof(DecomposeTable),
        nameof(DecomposeTable.RPC_OnConfirmTakeItem),
        typeof(PlayerRef),
        typeof(bool),
        typeof(int),
        typeof(int),
        typeof(int[]))]
    internal static class DecomposeTableFullRecoveryPatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = instructions.ToList();
            FieldInfo amountField = AccessTools.Field(typeof(CraftingItemRequirement), nameof(CraftingItemRequirement.amount));
            MethodInfo divisorMethod = AccessTools.Method(
                typeof(RecoveryCalculator),
                nameof(RecoveryCalculator.GetCraftingRecoveryDivisor));

            if (amountField == null || divisorMethod == null)
                throw new InvalidOperationException("FullRecycle could not resolve the crafting recovery patch members.");

            int replacements = 0;
            for (int i = 0; i < code.Count - 2; i++)
            {
                if (code[i].opcode != OpCodes.Ldfld ||
                    !Equals(code[i].operand, amountField) ||
                    code[i + 1].opcode != OpCodes.Ldc_I4_2 ||
                    (code[i + 2].opcode != OpCodes.Div && code[i + 2].opcode != OpCodes.Div_Un))
                {
                    continue;
                }

                // Only the constant load is swapped for the call, and the field load and division
                // stay. With recycling enabled an amount of 5 becomes 5 / 1 = 5 instead of 5 / 2 =
                // 2.
                code[i + 1].opcode = OpCodes.Call;
                code[i + 1].operand = divisorMethod;
                replacements++;
            }

            // Any count other than one means the method body has changed shape. Patching then
            // fails rather than leaving the method untouched or altering several divisions.
            if (replacements != 1)
                throw new InvalidOperationException($"FullRecycle expected one crafting recovery division, found {replacements}.");

            return code;
        }
    }

    [HarmonyPatch(
        typeof(DecomposeTable),
        nameof(DecomposeTable.RPC_OnConfirmTakeItem),
        typeof(PlayerRef),
        typeof(bool),
        typeof(int),
        typeof(int),
        typeof(int[]))]
    internal static class DecomposeTableRecycleScopePatch
    {
        [HarmonyPrefix]
        private static void Prefix(bool __1, int __2, out bool __state)
        {
            __state = RecycleContext.Enter(__1, __2);
        }

        [HarmonyFinalizer]
        private static Exception Finalizer(Exception __exception, bool __state)
        {
            if (__state)
                RecycleContext.Exit();

            // The finalizer runs whether or not the call threw. Returning the exception, or null,
            // keeps the original outcome.
            return __exception;
        }
    }
}
