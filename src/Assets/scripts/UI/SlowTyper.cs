using UnityEngine;
using UnityEngine.UI;


public class SlowTyper : MonoBehaviour {
    [Header("Animation")]
    [Range(0f, 0.1f)][Tooltip("0 means instant")]
    public float m_typeRate = 0.01f; // in seconds, per char

    public string m_fullText;
    Text m_text;
    bool m_paused;
    float m_fCursor;
            

    void Awake() {
        m_text = GetComponent<Text>();
    }

	/// <summary>
	/// The order of checks matters: empty text clears the label even while paused, and a zero rate
	/// shows everything at once.
	/// </summary>
	void Update () {
        if(m_text == null) { return; }

        if(string.IsNullOrEmpty(m_fullText)) {
            m_text.text = string.Empty;
            return;
        }

        if(m_paused) { return; }

        if(m_typeRate == 0f) {
            m_text.text = m_fullText;
            return;
        }

		int lastCursor = Mathf.FloorToInt(m_fCursor);
        // Characters advanced per frame = DT / rate. With DT 0.02 and rate 0.01, that is 2
        // characters.
        m_fCursor += GameEngine.DT / m_typeRate;
		int newCursor = Mathf.FloorToInt(m_fCursor);

        if(newCursor < m_fullText.Length) {
            // add substring + a bit of string to show the cursor keeps on typing
            m_text.text = m_fullText.Substring(0, newCursor) + "|";;
        } else if(lastCursor < m_fullText.Length) {
            // fill it whole text (otherwise it won't necessarly reach the end with __fCursor )
            m_text.text = m_fullText;
        }
    }

    /**
     * reset the animation 
     * autostart determines if we reset the draw and start it again (otherwise you'll need to call resume())
     **/ 
    public void setText(string newText, bool autoStart=true) {
        m_fullText = newText;
        m_fCursor = 0;
        m_paused = !autoStart;

        // The label is cleared here only for non-empty text. Update clears it for empty text.
        if(m_text != null && !string.IsNullOrEmpty(m_fullText)) {
            m_text.text = string.Empty;
        }
    }

    public void pause() {
        m_paused = true;
    }
    public void resume() {
        m_paused = false;
    }
    public void skipTyping() {
        if(!string.IsNullOrEmpty(m_fullText)) {
            // Moving the cursor to the end makes isTypingInProgress false and stops Update
            // rewriting the label.
            m_fCursor = m_fullText.Length;
            m_text.text = m_fullText;
        }
    }
    public bool isTypingInProgress() {
        // Empty or null text never counts as typing.
        return !string.IsNullOrEmpty(m_fullText) && Mathf.FloorToInt(m_fCursor) < m_fullText.Length;
    }
}
