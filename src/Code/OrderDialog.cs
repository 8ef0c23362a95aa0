/*
 * Runs an ordering puzzle. create writes the answer texts onto the row buttons in shuffled order
 * and records each row's height. resort places each row at the index given by its ID and gives it
 * that slot's recorded height as its target. done marks rows green or red by whether each shows
 * its correct text, disables them, and a second later destroys the dialog and reports the result.
 */
using UnityEngine;
using System.Collections.Generic;using UnityEngine.UI;

public class OrderDialog : MonoBehaviour {

	public Text timer_text, counter_text, titleText, descriptionText;
	
	public Button[] rows;
	
	public delegate void FinishDelegate(bool succ);
	
	private string[] rowTexts;

	public FinishDelegate finishDelegates;
	
	[HideInInspector]
	public float maxY, minY;
	private float[] rowYs;
	
	private bool success = true;
	
	/// <summary>
	/// Gives each row a back-reference to this dialog.
	/// </summary>
	void Awake(){
		foreach(var row in rows){
			row.gameObject.GetComponent<OrderDialogRow>().orderDialog = this;
		}
	}
	
	void Start () {
		// Records the rows' lowest and highest y positions as they stand at Start.
		minY = maxY = rows[0].gameObject.transform.position.y;
		for(int i = 1;i < rows.Length; i++){
			float y = rows[i].gameObject.transform.position.y;
			if(maxY < y) maxY = y;
			if(minY > y) minY = y;
		}
	}
	
	public void resort(){
		Button[] newRows = new Button[rows.Length];
		
		for(int  i = 0 ;i < rows.Length ;i++){
			// IDs must form a permutation of 0 to count - 1. A repeated ID leaves a slot null, and
			// an ID out of range throws.
			int ID = rows[i].gameObject.GetComponent<OrderDialogRow>().ID;
			newRows[ID] = rows[i];
		}
		
		rows = newRows;
		for(int i = 0;i < rows.Length; i++){
			rows[i].gameObject.GetComponent<OrderDialogRow>().targetY = rowYs[i];
		}
	}
	
	public void create(TriviaData data){
		titleText.text = data.title;
		descriptionText.text = data.description;
		rowTexts = data.selection;
		
		if(rowTexts == null || rows == null || rowTexts.Length != rows.Length){
			Debug.LogError ("Rows and row texts are null or not equal!");
			return;
		}
		
		
		List<int> taken = new List<int>();
		
		// Builds a random permutation by redrawing until an unused index comes up; with three
		// rows, taken might be 2, 0, 1.
		for(var i = 0;i < rowTexts.Length;i++){
			int rand = Random.Range(0,rowTexts.Length);
			while(taken.Contains(rand))
				rand = Random.Range(0, rowTexts.Length);
			taken.Add(rand);
		}
		
		rowYs = new float[rowTexts.Length];
		
		for(var i = 0;i < rowTexts.Length;i++){
			var row = rows[i];
			Text txt = row.gameObject.GetComponentInChildren<Text>();
			// Row i shows the text at shuffled index taken[i] and gets ID i, so IDs start as the
			// rows' current order.
			txt.text = rowTexts[taken[i]];
			
			row.gameObject.GetComponent<OrderDialogRow>().ID = i;
			rowYs[i] = row.gameObject.transform.position.y;
		}
	}
	
	public void done(){
		for(var i = 0;i < rows.Length;i++){
			var row = rows[i];
			var s = row.gameObject.GetComponentInChildren<Text>().text;
			
			// The order of data.selection is the answer: row i is correct when it shows
			// rowTexts[i].
			if(s == rowTexts[i]){
				row.gameObject.GetComponentInChildren<Text>().color = Color.green;
			}
			else {
				row.gameObject.GetComponentInChildren<Text>().color = Color.red;
				// success starts true, and a single wrong row makes the whole result a failure.
				success = false;
			}
		}
		
		foreach(var row in rows){
			row.gameObject.GetComponent<OrderDialogRow>().enabled = false;
			row.enabled = false;
		}
		
		// Invoke finds die by its name string, so renaming die would leave this call doing
		// nothing.
		Invoke ("die", 1);
	}
	
	private void die(){
		// Destroy takes effect only at the end of the frame, so the delegates below still run.
		Destroy(this.gameObject);
		
		if(finishDelegates != null){
			finishDelegates (success);
		}
	}
}
