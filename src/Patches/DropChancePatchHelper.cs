/*
 * Changes game drop-chance code so that its hard-coded float constant 10000 is fetched from
 * RecycleChanceRuntime instead. The shared helper finds that constant in a method's instructions,
 * replaces it with a call and requires exactly one match. Two transpilers apply the helper to the
 * group and pool chance methods of DropManager, and each passes its method name for the error
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using HarmonyLib;

using FullRecycle.Runtime;

namespace FullRecycle.Patches
{
    internal static class DropChancePatchHelper
    {
        internal static IEnumerable<CodeInstruction> ReplaceDenominator(
            IEnumerable<CodeInstruction> instructions,
            string target)
        {
            List<CodeInstruction> code = instructions.ToList();
            MethodInfo helperMethod = AccessTools.Method(
                typeof(RecycleChanceRuntime),
                nameof(RecycleChanceRuntime.GetProbabilityDenominator));

            if (helperMethod == null)
                throw new InvalidOperationException("FullRecycle could not resolve the recycle chance helper.");

            int replacements = 0;
            foreach (CodeInstruction instruction in code)
            {
                // Matches within a tolerance of 0.001 rather than by exact float equality.
                if (instruction.opcode != OpCodes.Ldc_R4 ||
                    !(instruction.operand is float value) ||
                    Math.Abs(value - 10000f) > 0.001f)
                {
                    continue;
                }

                // The instruction object is changed in place, so its labels and the surrounding
                // code stay the same. The call pushes the replacement float where the constant
                // was.
                instruction.opcode = OpCodes.Call;
                instruction.operand = helperMethod;
                replacements++;
            }

            // A count other than one means the target no longer has the expected shape, so the
            // helper throws instead of returning partly changed code.
            if (replacements != 1)
                throw new InvalidOperationException($"FullRecycle expected one recycle chance denominator in {target}, found {replacements}.");

            return code;
        }
    }

    [HarmonyPatch(typeof(DropManager), nameof(DropManager.GetDroppedItems), typeof(int))]
    internal static class DropManagerGroupChancePatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return DropChancePatchHelper.ReplaceDenominator(instructions, "DropManager.GetDroppedItems");
        }
    }

    [HarmonyPatch(typeof(DropManager), nameof(DropManager.GetDropPoolDataByID), typeof(cfg.Tables), typeof(int))]
    internal static class DropManagerPoolChancePatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return DropChancePatchHelper.ReplaceDenominator(instructions, "DropManager.GetDropPoolDataByID");
        }
    }
}
