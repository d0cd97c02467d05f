namespace Vagrus.Data
{
    /// <summary>
    /// One choice of an event step as read from JSON. script holds the choice's rules, one per
    /// line (conditions, test, combat and outcomes); GameEvent reads it into an EventChoice.
    /// </summary>
    public class JsonChoiceChunk
    {
        public string uid = "";
        public string description = "";
        public string script = "";
        public bool hidden;
        public bool crypted;
    }
}
