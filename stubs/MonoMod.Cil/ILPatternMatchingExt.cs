// Stand-in for MonoMod (absent here): Match* tests on Cecil instructions (real opcode and operand), used by ILCursor searches.
using System;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public static partial class ILPatternMatchingExt
    {
        private static string CecilName(Type type) => type.IsGenericType && !type.IsGenericTypeDefinition
            ? CecilName(type.GetGenericTypeDefinition()) + "<" + string.Join(",", Array.ConvertAll(type.GetGenericArguments(), CecilName)) + ">"
            : (type.FullName ?? type.Name).Replace('+', '/');

        internal static bool Is(this MemberReference member, Type declaringType, string name)
            => member != null && member.Name == name && member.DeclaringType != null && member.DeclaringType.FullName == CecilName(declaringType);
        internal static bool Is(this MemberReference member, string declaringTypeFullName, string name)
            => member != null && member.Name == name && member.DeclaringType != null && member.DeclaringType.FullName == declaringTypeFullName.Replace('+', '/');
        internal static bool Is(this TypeReference type, Type other) => type != null && type.FullName == CecilName(other);
        internal static bool Is(this MemberReference member, MemberInfo info)
        {
            if (member == null || info == null || member.Name != info.Name) return false;
            if (info is Type type) return member is TypeReference typeRef && typeRef.Is(type);
            if (member.DeclaringType == null || member.DeclaringType.FullName != CecilName(info.DeclaringType)) return false;
            if (info is MethodBase method && member is MethodReference methodRef)
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != methodRef.Parameters.Count) return false;
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsGenericParameter ? !methodRef.Parameters[i].ParameterType.IsGenericParameter
                        : methodRef.Parameters[i].ParameterType.FullName != CecilName(parameters[i].ParameterType)) return false;
                return true;
            }
            return info is FieldInfo && member is FieldReference;
        }

        private static bool Is(this Instruction instr, OpCode opcode) => instr != null && instr.OpCode == opcode;

        public static bool MatchLdarg(this Instruction instr, out int value)
        {
            value = -1;
            // A null instruction gives false here, as in every Match method of this stub, whereas
            // MonoMod's Match methods throw on a null instruction.
            if (instr == null) return false;
            OpCode op = instr.OpCode;
            if (op == OpCodes.Ldarg_0) value = 0;
            else if (op == OpCodes.Ldarg_1) value = 1;
            else if (op == OpCodes.Ldarg_2) value = 2;
            else if (op == OpCodes.Ldarg_3) value = 3;
            else if (op == OpCodes.Ldarg || op == OpCodes.Ldarg_S) value = ArgumentIndex(instr.Operand);
            return value >= 0;
        }
        public static bool MatchLdarg(this Instruction instr, int value) => instr.MatchLdarg(out int v) && v == value;
        private static int ArgumentIndex(object operand) => operand is ParameterDefinition p ? p.Sequence : operand is int i ? i : operand is sbyte s ? s : operand is byte b ? b : -1;

        // Locals.
        private static int LocalIndex(object operand) => operand is VariableReference v ? v.Index : operand is int i ? i : operand is sbyte s ? s : operand is byte b ? b : -1;
        public static bool MatchLdloc(this Instruction instr, out int value)
        {
            value = -1;
            if (instr == null) return false;
            OpCode op = instr.OpCode;
            if (op == OpCodes.Ldloc_0) value = 0;
            else if (op == OpCodes.Ldloc_1) value = 1;
            else if (op == OpCodes.Ldloc_2) value = 2;
            else if (op == OpCodes.Ldloc_3) value = 3;
            else if (op == OpCodes.Ldloc || op == OpCodes.Ldloc_S) value = LocalIndex(instr.Operand);
            return value >= 0;
        }
        public static bool MatchLdloc(this Instruction instr, int value) => instr.MatchLdloc(out int v) && v == value;
        public static bool MatchStloc(this Instruction instr, out int value)
        {
            value = -1;
            if (instr == null) return false;
            OpCode op = instr.OpCode;
            if (op == OpCodes.Stloc_0) value = 0;
            else if (op == OpCodes.Stloc_1) value = 1;
            else if (op == OpCodes.Stloc_2) value = 2;
            else if (op == OpCodes.Stloc_3) value = 3;
            else if (op == OpCodes.Stloc || op == OpCodes.Stloc_S) value = LocalIndex(instr.Operand);
            return value >= 0;
        }
        public static bool MatchStloc(this Instruction instr, int value) => instr.MatchStloc(out int v) && v == value;
        public static bool MatchLdcR4(this Instruction instr, out float value)
        {
            bool match = instr.Is(OpCodes.Ldc_R4) && instr.Operand is float;
            value = match ? (float)instr.Operand : 0f;
            return match;
        }
        public static bool MatchLdcR4(this Instruction instr, float value) => instr.MatchLdcR4(out float v) && v == value;
        public static bool MatchLdfld(this Instruction instr, out FieldReference value)
        {
            if (instr != null && (instr.OpCode == OpCodes.Ldfld) && instr.Operand is FieldReference r) { value = r; return true; }
            value = null;
            return false;
        }
        public static bool MatchLdfld(this Instruction instr, Type type, string name) => instr.MatchLdfld(out FieldReference r) && r.Is(type, name);
        public static bool MatchLdfld<T>(this Instruction instr, string name) => instr.MatchLdfld(typeof(T), name);
        public static bool MatchLdfld(this Instruction instr, string typeFullName, string name) => instr.MatchLdfld(out FieldReference r) && r.Is(typeFullName, name);
        public static bool MatchLdfld(this Instruction instr, FieldInfo field) => instr.MatchLdfld(out FieldReference r) && r.Is(field);
        public static bool MatchStfld(this Instruction instr, out FieldReference value)
        {
            if (instr != null && (instr.OpCode == OpCodes.Stfld) && instr.Operand is FieldReference r) { value = r; return true; }
            value = null;
            return false;
        }
        public static bool MatchStfld(this Instruction instr, Type type, string name) => instr.MatchStfld(out FieldReference r) && r.Is(type, name);
        public static bool MatchStfld<T>(this Instruction instr, string name) => instr.MatchStfld(typeof(T), name);
        public static bool MatchStfld(this Instruction instr, string typeFullName, string name) => instr.MatchStfld(out FieldReference r) && r.Is(typeFullName, name);
        public static bool MatchStfld(this Instruction instr, FieldInfo field) => instr.MatchStfld(out FieldReference r) && r.Is(field);
        public static bool MatchLdsfld(this Instruction instr, out FieldReference value)
        {
            if (instr != null && (instr.OpCode == OpCodes.Ldsfld) && instr.Operand is FieldReference r) { value = r; return true; }
            value = null;
            return false;
        }
        public static bool MatchLdsfld(this Instruction instr, Type type, string name) => instr.MatchLdsfld(out FieldReference r) && r.Is(type, name);
        public static bool MatchLdsfld<T>(this Instruction instr, string name) => instr.MatchLdsfld(typeof(T), name);
        public static bool MatchLdsfld(this Instruction instr, string typeFullName, string name) => instr.MatchLdsfld(out FieldReference r) && r.Is(typeFullName, name);
        public static bool MatchLdsfld(this Instruction instr, FieldInfo field) => instr.MatchLdsfld(out FieldReference r) && r.Is(field);
        public static bool MatchCall(this Instruction instr, out MethodReference value)
        {
            if (instr != null && (instr.OpCode == OpCodes.Call) && instr.Operand is MethodReference r) { value = r; return true; }
            value = null;
            return false;
        }
        public static bool MatchCall(this Instruction instr, Type type, string name) => instr.MatchCall(out MethodReference r) && r.Is(type, name);
        public static bool MatchCall<T>(this Instruction instr, string name) => instr.MatchCall(typeof(T), name);
        public static bool MatchCall(this Instruction instr, string typeFullName, string name) => instr.MatchCall(out MethodReference r) && r.Is(typeFullName, name);
        public static bool MatchCall(this Instruction instr, MethodBase method) => instr.MatchCall(out MethodReference r) && r.Is(method);
        public static bool MatchCallOrCallvirt(this Instruction instr, out MethodReference value)
        {
            if (instr != null && (instr.OpCode == OpCodes.Call || instr.OpCode == OpCodes.Callvirt) && instr.Operand is MethodReference r) { value = r; return true; }
            value = null;
            return false;
        }
        public static bool MatchCallOrCallvirt(this Instruction instr, Type type, string name) => instr.MatchCallOrCallvirt(out MethodReference r) && r.Is(type, name);
        public static bool MatchCallOrCallvirt<T>(this Instruction instr, string name) => instr.MatchCallOrCallvirt(typeof(T), name);
        public static bool MatchCallOrCallvirt(this Instruction instr, string typeFullName, string name) => instr.MatchCallOrCallvirt(out MethodReference r) && r.Is(typeFullName, name);
        public static bool MatchCallOrCallvirt(this Instruction instr, MethodBase method) => instr.MatchCallOrCallvirt(out MethodReference r) && r.Is(method);
        public static bool MatchBrfalse(this Instruction instr, out ILLabel value) => BranchTo(instr, OpCodes.Brfalse, OpCodes.Brfalse_S, out value);
        public static bool MatchBrfalse(this Instruction instr, ILLabel value) => instr.MatchBrfalse(out ILLabel v) && v == value;
        private static bool BranchTo(Instruction instr, OpCode longForm, OpCode shortForm, out ILLabel value)
        {
            value = instr != null && (instr.OpCode == longForm || instr.OpCode == shortForm) ? instr.Operand as ILLabel : null;
            return value != null;
        }
        public static bool MatchAdd(this Instruction instr) => instr.Is(OpCodes.Add);
        public static bool MatchSub(this Instruction instr) => instr.Is(OpCodes.Sub);
        public static bool MatchMul(this Instruction instr) => instr.Is(OpCodes.Mul);
        public static bool MatchDiv(this Instruction instr) => instr.Is(OpCodes.Div);
    }
}
