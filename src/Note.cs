global using Note = Vagrus.Note;

namespace Vagrus
{
	/// <summary>
	/// A note the player wrote; uid is "&lt;nodeuid&gt;_&lt;id&gt;" (see NotesUI).
	/// </summary>
	[System.Serializable]
	public class Note
	{
		public string uid;
		public string title;
		public string contentText;
		public int daystamp;

		public Note(string uid, string title, string contentText, int daystamp)
		{
			this.uid = uid;
			this.title = title;
			this.contentText = contentText;
			this.daystamp = daystamp;
		}

		public bool Search(string text) => title.ToLower().Contains(text.ToLower()) || contentText.ToLower().Contains(text.ToLower());
	}
}
