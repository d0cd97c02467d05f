/*
 * Pairs a save header with the widgets of one save-list slot; the constructor stores only the
 * header.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveGameSlot {
	public SaveHeader header;
	public bool empty;

	public Canvas canvas;
	public Button btnBox;
	public GameObject instance;
	public GameObject holder;
	public GameObject frame;
	public GameObject frameHover;
	public TextInputUI textInput;

	public SaveGameSlot (SaveHeader header) {
		this.header = header;
	}
}
