/*
 * Turns a touch's horizontal offset from the control's centre into a slider value, tracking the
 * finger that entered or pressed the control. While that pointer is inside or held down, Update
 * reads its touch each frame. Otherwise the slider eases back to 0. Every pointer event recomputes
 * the control's screen centre and width first.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class carControllerStick : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {
    public Slider slider;

    /// <summary>
    /// pressed follows enter and exit, and down follows press and release; tracking continues while
    /// either is true.
    /// </summary>
    bool pressed;
    bool down;

    Vector2 pos;
    float width;
    int pointerId;

    public float speed = 2;

    /// <summary>
    /// Converts the control's world position to screen space, giving the centre that offsets are
    /// measured from, and stores its rect width.
    /// </summary>
    void Recalc() {
        RectTransform rt = transform as RectTransform;
        this.pos = RectTransformUtility.WorldToScreenPoint(Camera.main, rt.position);
        this.width = rt.rect.width;
    }

    int originPointerId;

    void Update() {
        if(pressed || down) {
            Touch touch;
            if(GetTouchByFinger(this.originPointerId, out touch)) {
                // Example: width 200, centre x 500 and touch x 600 give diff 100 and
                // normalizedDiff 1, so the slider is set to -1. Slider clamps values beyond its
                // range.
                float diff = touch.position.x - pos.x;
                float normalizedDiff = diff / (width / 2);
                slider.value = normalizedDiff * -1; // зависит от того, в каком направление у слайдера возрастает value
            }
        } else
      if(slider.value != 0) {
            // Moves toward 0 at speed units per second; with speed 2, a value of 1 returns to 0 in
            // 0.5 seconds.
            slider.value = Mathf.MoveTowards(slider.value, 0, Time.deltaTime * speed);
        }
    }

    /// <summary>
    /// Returns false and a default Touch when no current touch has that finger id, leaving the
    /// slider as it was for that frame.
    /// </summary>
    bool GetTouchByFinger(int finderId, out Touch touch) {
        for(int i = 0; i < Input.touches.Length; i++) {
            var current = Input.touches[i];
            if(current.fingerId == finderId) {
                touch = current;
                return true;
            }
        }
        touch = new Touch();
        return false;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // A touch's pointerId is its finger id.
        this.originPointerId = eventData.pointerId;

        Recalc();
        pressed = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        Recalc();
        pressed = false;
    }

    public void OnPointerDown(PointerEventData eventData) {
        // A press also takes over the tracked pointer, so the most recent enter or press decides
        // which finger is followed.
        this.originPointerId = eventData.pointerId;
        Recalc();
        down = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        Recalc();
        down = false;
    }
}
