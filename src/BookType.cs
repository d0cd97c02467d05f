/// <summary>
/// Book types. None is zero, and Any at 1 is a separate member beside the specific types.
/// </summary>
public enum BookType
{
  None,
  Any,
  Objective,
  Rumor,
  Task,
  News,
  Quality,
  Codex,
  Notes,
}
