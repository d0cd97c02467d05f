/// <summary>
/// Holds the branching data of a combat choice: the current event step and the choice index, plus a
/// separate next step, event and action for the success and the failure outcomes. The constructor
/// stores each argument as given, without checks.
/// </summary>
public class CombatStep
{
    public EventStep curStep;
    public int choiceIdx;
    public EventStep successStep;
    public EventStep failStep;
    public GameEvent successEvent;
    public GameEvent failEvent;
    public ChoiceAction successAction;
    public ChoiceAction failAction;

    public CombatStep(EventStep curStep, int choiceIdx, EventStep successStep, EventStep failStep, GameEvent successEvent, GameEvent failEvent, ChoiceAction successAction, ChoiceAction failAction)
    {
        this.curStep = curStep;
        this.choiceIdx = choiceIdx;
        this.successStep = successStep;
        this.failStep = failStep;
        this.successEvent = successEvent;
        this.failEvent = failEvent;
        this.successAction = successAction;
        this.failAction = failAction;
    }
}
