/*
 * Plays the click sound and creates the prefab dialog only when no earlier copy is still alive.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class DialogInstantiater : MonoBehaviour
{
    GameObject m_Dialog;
    public GameObject m_DialogPrefab;

    public void instantiateDialog()
    {
        MasterAudio.PlaySoundAndForget("GUI/DialogButtonClicked");
        if (!m_Dialog)
        {
            m_Dialog = Instantiate(m_DialogPrefab);
        }
    }
}
