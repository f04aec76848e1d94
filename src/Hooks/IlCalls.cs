using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;

namespace PhainonMod.Hooks
{
    /// <summary>
    /// Helpers for matching call targets in IL edits.
    /// </summary>
    internal static class IlCalls
    {
        // The method a call/callvirt instruction invokes as a MethodReference;
        // a reflection MethodBase operand is imported. Null for anything else
        // or when the import fails.
        internal static MethodReference Target(this ILContext il, Instruction instr)
        {
            // Only call and callvirt are read. newobj, ldftn and every other opcode give null.
            if (instr == null || (instr.OpCode != OpCodes.Call && instr.OpCode != OpCodes.Callvirt))
            {
                return null;
            }
            switch (instr.Operand)
            {
                case MethodReference reference:
                    return reference;
                case MethodBase method:
                    try
                    {
                        // A reflection operand is imported into the module being edited so it can
                        // be compared as a MethodReference.
                        return il.Import(method);
                    }
                    catch
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        internal static bool Is(this MethodReference method, string declaringType, string name)
        {
            // Matched by declaring type and name only, not by signature, so any overload matches.
            return method != null && method.Name == name && method.DeclaringType?.FullName == declaringType;
        }
    }
}
