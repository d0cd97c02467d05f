/*
 * Pairs a validation message with the item it concerns; the codex variant also builds an editor
 * link from the entry's ID.
 */
namespace Vagrus.Data
{
    public class ScriptError<T>
    {
        public string Description;
        public T Item;
        public string Link;
    }

    public class CodexScriptError : ScriptError<CodexEntry>
    {
        public CodexScriptError(string description, CodexEntry codex)
        {
            Description = description;
            Link = $"https://studio.example/editor/?codexuid={codex.ID}";
            Item = codex;
        }
    }
}
