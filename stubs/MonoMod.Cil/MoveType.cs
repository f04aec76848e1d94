// Stand-in for MonoMod (absent here): where an ILCursor stands after a move.
namespace MonoMod.Cil
{
    public enum MoveType { Before, AfterLabel, After }
}
