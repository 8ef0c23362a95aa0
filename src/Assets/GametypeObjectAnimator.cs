/*
 * Sets the child Animator's jump trigger when the parent MinigameTest becomes the chapter's active
 * minigame, with the walker on that chapter and no cutscene running, and sets idle when that ends;
 * triggers fire only on change.
 */
using UnityEngine;

public class GametypeObjectAnimator : MonoBehaviour
{
    Animator animator;

    bool _active;

    private MinigameTest mg
    {
        get
        {
            return transform.parent.GetComponent< MinigameTest >();
        }
    }

    void Awake()
    {
        animator = gameObject.GetComponentInChildren<Animator>();
    }

    void OnEnable()
    {
        _active = false;
    }

    void Update ()
    {
        bool active = mg.chapter.active_minigame == mg && mg.chapter.walker.CH == mg.chapter && !Cutscene.cutscene_running;
        if(active != _active)
        {
            if (active)
                animator.SetTrigger("jump");
            else
                animator.SetTrigger("idle");
            _active = active;
        }
	}
}
