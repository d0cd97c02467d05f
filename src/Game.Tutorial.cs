public partial class Game
{
    /// <summary>
    /// Called once the caravan screen is built: the vanilla start tutorial shows while it is still
    /// due, as the end of a turn shows it.
    /// </summary>
    public void WatchTutorial()
    {
        if (IsVanillaTutorial() && calendar.GetDayCount() < 4) caravan.ShowVanillaTutorial();
    }
}
