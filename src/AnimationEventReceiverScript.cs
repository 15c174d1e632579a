/*
 * Turns animation events, which Unity delivers by calling methods of these names, into static C#
 * events that any listener can subscribe to without a reference to the animated object.
 */
using UnityEngine;

public class AnimationEventReceiverScript : MonoBehaviour {
    public static event System.Action OnStartClickableMove;
    public static event System.Action OnStopClickableMove;
    public static event System.Action OnTapTutorialEvent;

    void StartClickableMove() {
        if (OnStartClickableMove != null) {
            OnStartClickableMove();
        }
    }

    void StopClickableMove() {
        if (OnStopClickableMove != null) {
            OnStopClickableMove();
        }
    }

    void ShowAnimEnd() { }
    void ShowAnimStart() { }

    void TapTutorialEvent() {
        if (OnTapTutorialEvent != null) {
            OnTapTutorialEvent();
        }
    }
}
