/// <summary>
/// Records which side ended a crew combat early and why.
/// </summary>
public class CrewCombatAbort{
    public AbortReason reason;
    public CrewSide side; //who is aborting the combat: enemy flees or player is being defeated and surrenders
    public CrewCombatAbort(AbortReason reason, CrewSide side){
        this.reason = reason;
        this.side = side;
    }
}
