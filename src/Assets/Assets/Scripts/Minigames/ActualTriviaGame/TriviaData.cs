/*
 * Holds one trivia question: its id, title, description and answer texts.
 */
using UnityEngine;

public class TriviaData {
	public string id;
	public string title;
	public string description;
	public string[] selection = new string[4];
}
