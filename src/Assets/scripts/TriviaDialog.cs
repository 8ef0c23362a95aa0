/*
 * Shows a three-answer trivia question. create places the answers on the rows in a random order,
 * where the first answer in the data is the correct one. The first button pressed is coloured
 * green or red and locks all rows. One second later the dialog destroys itself and reports whether
 * the answer was right.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using System;

public class TriviaDialog : MonoBehaviour {

    public Text titleText;
    public Text descriptionText;
    public Button[] rows;
    string[] rowTexts;
    public delegate void FinishDelegate(bool success);
    public FinishDelegate finishDelegates;
    bool success = true;

    public Text timer_text;
    public Text counter_text;

    public void create(TriviaData data)
    {
        titleText.text = data.title;
        descriptionText.text = data.description;
        var MAX_TRIVIA_SELECTIONS = 3;
        rowTexts = data.selection;
        if(rowTexts == null || rows == null)
        {
            Debug.LogError("Rows and row texts are null or not equal!");
            return;
        }

        List<int> order = new List<int>();
        // This draws a random permutation of 0..2 by redrawing any index already taken. It needs
        // at least three rows and three answer texts.
        for(int i = 0; i < MAX_TRIVIA_SELECTIONS; i++)
        {
            int j = UnityEngine.Random.Range(0, MAX_TRIVIA_SELECTIONS);
            while (order.Contains(j))
            {
                j = UnityEngine.Random.Range(0, MAX_TRIVIA_SELECTIONS);
            }
            order.Add(j);
        }

        for (int i = 0; i < MAX_TRIVIA_SELECTIONS; i++)
        {
            var r = rows[i];
            Text tex = r.gameObject.GetComponentInChildren<Text>();
            tex.text = rowTexts[order[i]];
        }
    }

    public void buttonPressed(Button b)
    {
        Text tex = b.gameObject.GetComponentInChildren<Text>();
        // Correctness is judged by comparing the pressed row's text with the first answer text.
        if (tex.text == rowTexts[0])
        {
            tex.color = Color.green;
        }
        else
        {
            tex.color = Color.red;
            success = false;
        }

        // Disabling every row means only the first press counts.
        foreach (var r in rows)
        {
            r.enabled = false;

        }

        Invoke("done", 1f);
    }

    void done()
    {
        Destroy(gameObject);
        if(finishDelegates != null)
        finishDelegates(success);
    }
}
