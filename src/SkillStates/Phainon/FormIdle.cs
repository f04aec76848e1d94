using EntityStates;

namespace PhainonMod.SkillStates.Phainon
{
    /// <summary>
    /// The Form machine's initial and main state: it waits, at the lowest interrupt priority, until the form
    /// states (stage entrance, Khaslana spawn, Final Hit) are put on the machine.
    /// </summary>
    public class FormIdle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}
