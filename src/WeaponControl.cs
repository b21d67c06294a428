using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Battle control of one part (press to use, hold for its extra action, slider to aim) or of the
/// vehicle's mech suspensions (slider only).
/// </summary>
public class WeaponControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Image icon;
    public Image reload;
    public Slider slider;
    public float holdTime = 0.5f;

    Additional additional;
    VehicleBase vehicle;
    float downTime = -1f;

    public void Init(Additional a)
    {
        additional = a;
        icon.sprite = a.GetIcon().GetSprite();
        slider.value = a.GetSliderValue();
        slider.onValueChanged.AddListener(a.SetSliderValue);
    }

    public void Init(VehicleBase v, ControllerIcon controllerIcon)
    {
        vehicle = v;
        icon.sprite = controllerIcon.GetSprite();
        reload.fillAmount = 0f;
        slider.onValueChanged.AddListener(v.SetSliderValue);
    }

    public void Action()
    {
        if (additional)
            additional.Action();
    }

    // A part with an extra action fires on a short press; one without fires at once.
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!additional) return;
        downTime = Time.time;
        if (!additional.hasExtraAction)
            Action();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (additional && additional.hasExtraAction && downTime >= 0f)
            Action();
        downTime = -1f;
    }

    void Update()
    {
        if (additional ? !additional.isAlive : !vehicle)
        {
            gameObject.SetActive(false);
            return;
        }
        if (!additional) return;
        reload.fillAmount = additional.GetReloadingTime();
        if (additional.hasExtraAction && downTime >= 0f && Time.time - downTime >= holdTime)
        {
            downTime = -1f;
            additional.ExtraAction();
        }
    }
}
