// Stand-in for MonoMod (absent here): a method body under manipulation, with imports and labels.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil
{
    public partial class ILContext : IDisposable
    {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }
        public Mono.Cecil.Cil.MethodBody Body => Method.Body;
        public ModuleDefinition Module => Method.Module;
        public ILProcessor IL { get; }
        public Collection<Instruction> Instrs => Body.Instructions;
        public event Action OnDispose;
        internal readonly List<ILLabel> labels = new List<ILLabel>();
        public readonly List<Delegate> StandInDelegates = new List<Delegate>();

        public ILContext(MethodDefinition method)
        {
            Method = method;
            IL = method.Body.GetILProcessor();
            foreach (Instruction instr in Instrs)
            {
                if (instr.Operand is Instruction target) instr.Operand = DefineLabel(target);
                else if (instr.Operand is Instruction[] targets) instr.Operand = Array.ConvertAll(targets, t => DefineLabel(t));
            }
        }

        /// <summary>
        /// Branch operands become ILLabels in the constructor, and this Invoke never turns them
        /// back into Instructions or adjusts short and long branch forms afterwards, whereas
        /// MonoMod's Invoke does both once the manipulator has run.
        /// </summary>
        public void Invoke(Manipulator manipulator)
        {
            manipulator(this);
        }

        public ILLabel DefineLabel()
        {
            var label = new ILLabel(this);
            labels.Add(label);
            return label;
        }

        public ILLabel DefineLabel(Instruction target)
        {
            var label = DefineLabel();
            label.Target = target;
            return label;
        }

        public IEnumerable<ILLabel> GetIncomingLabels(Instruction instr) => labels.FindAll(l => l.Target == instr);

        public int IndexOf(Instruction instr) => Instrs.IndexOf(instr);

        public MethodReference Import(MethodBase method) => Module.ImportReference(method);
        public FieldReference Import(FieldInfo field) => Module.ImportReference(field);
        public TypeReference Import(Type type) => Module.ImportReference(type);
        public MethodReference Import(MethodReference method) => Module.ImportReference(method);
        public FieldReference Import(FieldReference field) => Module.ImportReference(field);
        public TypeReference Import(TypeReference type) => Module.ImportReference(type);

        public override string ToString() => "// ILContext: " + Method.FullName + Environment.NewLine + string.Join(Environment.NewLine, Instrs);

        public void Dispose()
        {
            OnDispose?.Invoke();
            OnDispose = null;
        }

        // A method "<declaringType>::<name>" in a throwaway module whose body is a single ret: the game's IL is absent.
        public static MethodDefinition StandInEmptyMethod(string declaringType, string name)
        {
            ModuleDefinition module = ModuleDefinition.CreateModule("StandIn." + declaringType, ModuleKind.Dll);
            int dot = declaringType.LastIndexOf('.');
            var type = new TypeDefinition(dot < 0 ? "" : declaringType.Substring(0, dot), declaringType.Substring(dot + 1),
                Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Class, module.TypeSystem.Object);
            module.Types.Add(type);
            var method = new MethodDefinition(name, Mono.Cecil.MethodAttributes.Public, module.TypeSystem.Void);
            type.Methods.Add(method);
            method.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
            return method;
        }

        // Runs a manipulator once, at once, over an empty body of the named game method (what IL.* events and ILHook do here).
        public static void StandInRun(string declaringType, string name, Manipulator manipulator)
        {
            using (var context = new ILContext(StandInEmptyMethod(declaringType, name)))
                context.Invoke(manipulator);
        }
    }
}
