// Stand-in for MonoMod (absent here): a position in an ILContext's instruction list that finds, inserts and removes real Cecil instructions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil
{
    public partial class ILCursor
    {
        public ILContext Context { get; }
        private int index;
        private bool afterLabels;
        private int lastNextMatch = -1, lastPrevMatch = -1, lastPrevStart = -1;

        public ILCursor(ILContext context) { Context = context; }
        public ILCursor(ILCursor other) { Context = other.Context; index = other.index; afterLabels = other.afterLabels; }
        /// <summary>
        /// The copy keeps index and afterLabels but not the remembered matches, so its first
        /// TryGotoNext can match at the current index again, unlike MonoMod, whose copy carries the
        /// search target along.
        /// </summary>
        public ILCursor Clone() => new ILCursor(this);

        public MethodDefinition Method => Context.Method;
        public Mono.Cecil.Cil.MethodBody Body => Context.Body;
        public ModuleDefinition Module => Context.Module;
        public ILProcessor IL => Context.IL;
        public Collection<Instruction> Instrs => Context.Instrs;

        public int Index
        {
            get => index;
            set { Goto(value); }
        }
        public Instruction Next
        {
            get => index < Instrs.Count ? Instrs[index] : null;
            set => Goto(value);
        }

        /// <summary>
        /// setTarget is ignored in this stub and every Goto clears the remembered matches, so the
        /// next search can match at the landed index; in MonoMod, setTarget true makes the next
        /// search skip that instruction.
        /// </summary>
        public ILCursor Goto(int newIndex, MoveType moveType = MoveType.Before, bool setTarget = false)
        {
            if (newIndex < 0) newIndex += Instrs.Count + 1;
            if (newIndex < 0 || newIndex > Instrs.Count) throw new ArgumentOutOfRangeException(nameof(newIndex));
            index = moveType == MoveType.After ? Math.Min(newIndex + 1, Instrs.Count) : newIndex;
            afterLabels = moveType == MoveType.AfterLabel;
            lastNextMatch = lastPrevMatch = -1;
            return this;
        }

        public ILCursor Goto(Instruction instruction, MoveType moveType = MoveType.Before, bool setTarget = false)
        {
            int at = instruction == null ? Instrs.Count : Instrs.IndexOf(instruction);
            if (at < 0) throw new ArgumentException("Instruction is not in this method body.", nameof(instruction));
            return Goto(at, moveType, setTarget);
        }

        private static bool Matches(Collection<Instruction> instrs, int start, Func<Instruction, bool>[] predicates)
        {
            if (start < 0 || start + predicates.Length > instrs.Count) return false;
            for (int j = 0; j < predicates.Length; j++)
                if (!predicates[j](instrs[start + j])) return false;
            return true;
        }

        private void Land(int start, int length, MoveType moveType)
        {
            Goto(moveType == MoveType.After ? start + length : start);
            afterLabels = moveType == MoveType.AfterLabel;
        }

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            int from = lastNextMatch == index ? index + 1 : index;
            for (int i = from; i + predicates.Length <= Instrs.Count; i++)
            {
                if (!Matches(Instrs, i, predicates)) continue;
                Land(i, predicates.Length, moveType);
                if (moveType != MoveType.After) lastNextMatch = index;
                return true;
            }
            return false;
        }

        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates) => GotoNext(MoveType.Before, predicates);
        public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            if (!TryGotoNext(moveType, predicates)) throw new KeyNotFoundException("No matching instructions after index " + index + " in " + Method.FullName);
            return this;
        }

        public bool TryGotoPrev(params Func<Instruction, bool>[] predicates) => TryGotoPrev(MoveType.Before, predicates);
        public bool TryGotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            int from = Math.Min(index - 1, Instrs.Count - predicates.Length);
            if (lastPrevMatch == index) from = Math.Min(from, lastPrevStart - 1);
            for (int i = from; i >= 0; i--)
            {
                if (!Matches(Instrs, i, predicates)) continue;
                Land(i, predicates.Length, moveType);
                lastPrevMatch = index;
                lastPrevStart = i;
                return true;
            }
            return false;
        }

        public ILCursor GotoPrev(params Func<Instruction, bool>[] predicates) => GotoPrev(MoveType.Before, predicates);
        public ILCursor GotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            if (!TryGotoPrev(moveType, predicates)) throw new KeyNotFoundException("No matching instructions before index " + index + " in " + Method.FullName);
            return this;
        }

        public ILLabel DefineLabel() => Context.DefineLabel();

        public ILLabel MarkLabel()
        {
            ILLabel label = Context.DefineLabel();
            MarkLabel(label);
            return label;
        }

        public ILCursor MarkLabel(ILLabel label)
        {
            label.Target = Next;
            afterLabels = true;
            return this;
        }

        public ILCursor MarkLabel(Instruction instruction)
        {
            Context.DefineLabel(instruction);
            return this;
        }

        private ILCursor Insert(Instruction instruction)
        {
            Instruction next = Next;
            if (afterLabels && next != null)
                foreach (ILLabel label in Context.GetIncomingLabels(next).ToList())
                    label.Target = instruction;
            Instrs.Insert(index, instruction);
            index++;
            lastNextMatch = lastPrevMatch = -1;
            return this;
        }

        private static Instruction Make(OpCode opcode, object operand)
        {
            Instruction instruction = Instruction.Create(OpCodes.Nop);
            instruction.OpCode = opcode;
            instruction.Operand = operand;
            return instruction;
        }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));
        public ILCursor Emit(OpCode opcode, int operand) => Insert(opcode.OperandType == OperandType.ShortInlineI ? Make(opcode, (sbyte)operand) : opcode.OperandType == OperandType.ShortInlineVar || opcode.OperandType == OperandType.InlineVar ? Make(opcode, Body.Variables[operand]) : Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, long operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, float operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, double operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, sbyte operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, byte operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, string operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, ILLabel operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, ILLabel[] operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, Instruction operand) => Insert(Make(opcode, Context.DefineLabel(operand)));
        public ILCursor Emit(OpCode opcode, VariableDefinition operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, ParameterDefinition operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, CallSite operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, MethodReference operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, FieldReference operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, TypeReference operand) => Insert(Make(opcode, operand));
        public ILCursor Emit(OpCode opcode, MethodBase operand) => Insert(Make(opcode, Context.Import(operand)));
        public ILCursor Emit(OpCode opcode, FieldInfo operand) => Insert(Make(opcode, Context.Import(operand)));
        public ILCursor Emit(OpCode opcode, Type operand) => Insert(Make(opcode, Context.Import(operand)));
        public ILCursor Emit(OpCode opcode, object operand)
        {
            switch (operand)
            {
                case MethodBase method: return Emit(opcode, method);
                case FieldInfo field: return Emit(opcode, field);
                case Type type: return Emit(opcode, type);
                case Instruction target: return Emit(opcode, target);
                default: return Insert(Make(opcode, operand));
            }
        }

        public ILCursor Emit<T>(OpCode opcode, string memberName)
        {
            MemberInfo member = typeof(T).GetMember(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).First();
            return Emit(opcode, (object)member);
        }

        // The game's IL never runs here, so a delegate is kept on the context and stands as a nop placeholder.
        public int EmitDelegate<T>(T action) where T : Delegate
        {
            Context.StandInDelegates.Add(action);
            Insert(Instruction.Create(OpCodes.Nop));
            return Context.StandInDelegates.Count - 1;
        }

        public ILCursor Remove() => RemoveRange(1);

        public ILCursor RemoveRange(int count)
        {
            for (int n = 0; n < count; n++)
            {
                Instruction removed = Next;
                Instrs.RemoveAt(index);
                foreach (ILLabel label in Context.GetIncomingLabels(removed).ToList())
                    label.Target = Next;
            }
            lastNextMatch = lastPrevMatch = -1;
            return this;
        }

        public override string ToString() => "// ILCursor: " + Method.FullName + ", " + index + ", " + (afterLabels ? "AfterLabel" : "Before");
    }
}
