/*
 * Keeps one live object per concrete subclass. In Awake, a later duplicate destroys its whole game
 * object, while a destroyed earlier entry is simply replaced.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Singleton : MonoBehaviour
{
    static Dictionary<Type, Singleton> instances = new Dictionary<Type, Singleton>();

    public virtual void Awake()
    {
        Singleton existing;
        if (instances.TryGetValue(GetType(), out existing) && existing && existing != this)
        {
            Destroy(gameObject);
            return;
        }
        instances[GetType()] = this;
    }
}
