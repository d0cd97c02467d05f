/// <summary>
/// Plain data holder with no methods: a camp mode, integer ration and defence settings, boolean
/// toggles for hunting, foraging, odd jobs, locks, boosts and silent options, plus a nested
/// Vagrus.HFSave value.
/// </summary>
public class CampUISave
{
    public CampMode campMode;
    public int consumptionRation;
    public int defenceMode;

    public bool huntingScouts;

    public bool foragingWorkers;
    public bool foragingSlaves;

    public bool oddJobsWorkers;
    public bool oddJobsSlaves;

    public bool moraleBoost;

    public bool rationLock;
    public bool payLock;
    public bool huntingLock;
    public bool oddJobsLock;
    public bool promiseDouble;
    public bool payAll;
    public bool healBoost;
    public bool silentHeal;

    public bool silentHF;
    public Vagrus.HFSave hfSave;
}
