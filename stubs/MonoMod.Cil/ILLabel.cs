// Stand-in for MonoMod (absent here): a branch target inside an ILContext that follows its instruction.
using Mono.Cecil.Cil;

namespace MonoMod.Cil
{
    public partial class ILLabel
    {
        public ILContext Context { get; }
        public Instruction Target { get; set; }
        internal ILLabel(ILContext context, Instruction target = null) { Context = context; Target = target; }
        public override string ToString() => Target == null ? "ILLabel(unmarked)" : "ILLabel(IL_" + Target.Offset.ToString("x4") + ")";
    }
}
