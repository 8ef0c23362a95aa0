/*
 * Destroys its GameObject m_LifeTime seconds after each enable, via a coroutine.
 */
using UnityEngine;
using System.Collections;

public class KillMe : MonoBehaviour
{
    [SerializeField]
    float m_LifeTime;

    void OnEnable()
    {
        StartCoroutine(die());
    }

    IEnumerator die()
    {
        yield return new WaitForSeconds(m_LifeTime);

        Destroy(this.gameObject);
    }
}
