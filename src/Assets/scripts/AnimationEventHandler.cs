using UnityEngine;

public class AnimationEventHandler : MonoBehaviour
{
    public GameObject MessageTo;
    public string Message;

    // Called by the Animation Event of the animation on this object.
    public void OnAnimationEvent()
    {
        if (MessageTo && !string.IsNullOrEmpty(Message))
        {
            // DontRequireReceiver keeps a missing handler method from raising an error.
            MessageTo.SendMessage(Message, SendMessageOptions.DontRequireReceiver);
        }
    }
}
