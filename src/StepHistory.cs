/// <summary>
/// Log entries that pair an event step with the day it was recorded. ChoiceHistory also records the
/// chosen index. Each class has a second constructor that rebuilds the step from a save record by
/// looking up its UID through EventStep.FindByUID.
/// </summary>
public class StepHistory
{
    public int daystamp;
    public EventStep step;

    public StepHistory(EventStep step, int daystamp)
    {
        this.step = step;
        this.daystamp = daystamp;
    }

    public StepHistory(StepHistorySave historySave)
    {
        this.step = EventStep.FindByUID(historySave.step);
        this.daystamp = historySave.daystamp;
    }
}

public class ChoiceHistory
{
    public int daystamp;

    public int idx;
    public EventStep step;

    public ChoiceHistory(EventStep step, int idx, int daystamp)
    {
        this.step = step;
        this.idx = idx;
        this.daystamp = daystamp;
    }
    public ChoiceHistory(ChoiceHistorySave historySave)
    {
        this.step = EventStep.FindByUID(historySave.step);
        this.idx = historySave.idx;
        this.daystamp = historySave.daystamp;
    }
}
