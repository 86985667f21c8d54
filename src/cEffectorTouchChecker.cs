/*
 * Runs the game at triple speed while the first touch is held still, and returns to normal speed
 * when that touch ends or is canceled.
 */
using UnityEngine;

public class cEffectorTouchChecker : MonoBehaviour
{

    void CheckTouch()
    {
        if (Input.touchCount <= 0)
            return;
        
        Touch touch = Input.GetTouch (0);

        if (touch.phase == TouchPhase.Stationary)
            Time.timeScale = 3;
        else if (touch.phase == TouchPhase.Canceled)
            Time.timeScale = 1;
        else if (touch.phase == TouchPhase.Ended)
            Time.timeScale = 1;

    }
    void Update()
    {
        CheckTouch();
    }
}
