/*
 * Holds an action string with a list of CharacterPostAction entries, created empty.
 */
using System.Collections.Generic;

public class AfterClashAction {
	public string action;
	public List<CharacterPostAction> charlist;

	public AfterClashAction(string action) {
		this.action = action;
		this.charlist = new List<CharacterPostAction>();
	}
}
