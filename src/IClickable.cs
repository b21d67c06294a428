/*
 * Touch callbacks for down, up, tap-as-button and cancel, plus access to the sprite renderer
 * involved.
 */
using UnityEngine;

public interface IClickable {
    void OnTouchDown();
    void OnTouchUp();
    void OnTouchUpAsButton();
    void OnTouchCanceled();
    SpriteRenderer GetRenderer();
}
