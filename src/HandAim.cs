/*
 * Shows one on-screen arc control for a part whose slider can be rotated. Once attached through
 * the static instance, it sits under the part's handAimHolder. Each LateUpdate it places the aim
 * marker on the arc from the part's slider value and copies the part's Dummy slot transforms onto
 * its lines. Dragging turns the touch into a 0 to 1 slider value sent to the part, and a tap
 * without a drag fires the part's Action.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HandAim : MonoBehaviour
{
    /// <summary>
    /// Last awakened instance; the static helpers do nothing while it is null.
    /// </summary>
    public static HandAim self;

    List<BodySlot> dummies = new List<BodySlot>();

    public Transform[] lines;
    
    public bool inversed;
    
    public Image fillImage;
    
    public Transform aim;
    
    public float radius;
    
    public float amount;
    
    float max = 1;
    Vector3 start, end;
    float min;
    bool dragged;

    float prevValue = -1f;
    public Additional additional;

    /// <summary>
    /// start is fixed from radius here, so changing radius later does not move it.
    /// </summary>
    void Awake()
    {
        self = this;
        Detach();
        start = new Vector2(0, radius);
    }
    
    public static void Init(Additional additional)
    {
        if(self)
        {
            self.Attach(additional);
        }
    }

    public static void DetachFromAdditional(Additional additional)
    {
        if (!self) return;
        if (self.additional == additional)
        {
            self.Detach();
        }
    }

    public static bool IsAdditionalAttached(Additional additional)
    {
        if (!self) return false;
        return self.additional == additional;
    }

    /// <summary>
    /// Parts without a handAimHolder or with slider rotation disabled are ignored, and any current
    /// attachment stays. amount (twice handAimFill) sets how far the arc end swings. min is the
    /// cosine between start and end and is used to normalise drags. Lines beyond the Dummy count
    /// are hidden, and prevValue is reset so the first drag always sends.
    /// </summary>
    public void Attach(Additional additional)
    {
        if (additional.handAimHolder && additional.sliderRotationEnabled)
        {
            gameObject.SetActive(true);
            this.additional = additional;
            transform.SetParent(additional.handAimHolder);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            fillImage.fillAmount = additional.handAimFill;
            amount = additional.handAimFill * 2f;
            
            
            end = Vector3.SlerpUnclamped(start, new Vector2(0, -radius), -amount);
            end = new Vector3(end.z, end.y);
            min = Vector3.Dot(start.normalized, end.normalized);
            SetTime(additional.GetSliderValue());
            dummies.Clear();
            foreach (var item in additional.slots)
            {
                if (item.type == BodySlot.Type.Dummy)
                    dummies.Add(item);
            }
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i].gameObject.SetActive(i < dummies.Count);
            }
            
            prevValue = -1f;
        }
    }

    public void Detach()
    {
        transform.SetParent(null);
        additional = null;
        dummies.Clear();
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        if (additional)
        {
            SetTime(additional.GetSliderValue());
            for (int i = 0; i < dummies.Count; i++)
            {
                if (lines.Length > i)
                {
                    lines[i].position = dummies[i].transform.position;
                    lines[i].rotation = dummies[i].transform.rotation;
                }
            }
        }
    }

    /// <summary>
    /// t = 0 puts the marker at start and t = 1 at end, along the arc; the marker is then turned
    /// toward this object's centre.
    /// </summary>
    void SetTime(float t)
    {
        end = Vector3.SlerpUnclamped(start, new Vector2(0, -radius), -amount);
        end = new Vector3(end.z, end.y);
        var newPos = Vector3.SlerpUnclamped(start, end, t);
        Vector2 pos = new Vector2(newPos.x, newPos.y);
        aim.localPosition = pos;
        Vector3 dir2Target = (transform.position - aim.position);
        float rot = Mathf.Atan2(dir2Target.y, dir2Target.x) * Mathf.Rad2Deg;
        aim.transform.rotation = Quaternion.AngleAxis(rot, Vector3.forward);
    }

    public void PointerDown()
    {
        dragged = false;
    }

    /// <summary>
    /// A press and release with no OnDraged in between counts as a tap.
    /// </summary>
    public void PointerUp()
    {
        if (!dragged)
        {
            Action();
        }
        dragged = false;
    }
    public void Action()
    {
        if (additional && additional.isAlive)
        {
            additional.Action();
        }
    }

    public void OnTapped(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(aim.gameObject, eventData);
    }
    
    /// <summary>
    /// The touch is projected at this object's depth, mirrored when the vehicle faces right, scaled
    /// to end's length and turned into the local frame. Its cosine with end maps linearly from
    /// min..1 to 0..1: with min 0, a cosine of 0.5 gives 0.5. Directions before start snap to 0 and
    /// those past end snap to 1.
    /// </summary>
    public void OnDraged(PointerEventData eventData)
    {
        dragged = true;
        if (additional && additional.vehicle)
        {
            inversed = additional.vehicle.direction == VehicleOrientation.Right;
        }
        if (!additional)
        {
            end = Vector3.SlerpUnclamped(start, new Vector2(0, -radius), -amount);
            end = new Vector3(end.z, end.y);
            min = Vector3.Dot(start.normalized, end.normalized);
        }
            float depth = transform.position.z - Camera.main.transform.position.z;
            var touchPoint = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, depth));
            var mouseDir = touchPoint - transform.position;
            if (inversed)
            {
                mouseDir.x *= -1;
                mouseDir = Quaternion.AngleAxis(-1 * transform.rotation.eulerAngles.z, Vector3.back) * (mouseDir * (end.magnitude / mouseDir.magnitude));
            }
            else
            {
                mouseDir = Quaternion.AngleAxis(transform.rotation.eulerAngles.z, Vector3.back) * (mouseDir * (end.magnitude / mouseDir.magnitude));
            }
            float dot = Vector3.Dot(mouseDir.normalized, end.normalized);
            float angle = Mathf.Clamp01((dot - min) / (max - min));
            if (AngleDir(start, mouseDir, Vector3.back) < 1)
            {
                angle = 0;
                aim.localPosition = start;
            }
            else if (AngleDir(end, mouseDir, Vector3.back) == 1)
            {
                angle = 1;
                aim.localPosition = end;
            }
            else
            {
                aim.localPosition = mouseDir;
            }
        Vector3 dir2Target = (transform.position - aim.position);
        float rot = Mathf.Atan2(dir2Target.y, dir2Target.x) * Mathf.Rad2Deg;
        aim.transform.rotation = Quaternion.AngleAxis(rot, Vector3.forward);
        // The value is sent only when it changed.
        if (additional && additional.isAlive && additional.sliderRotationEnabled)
        {
            if (angle != prevValue)
            {
                prevValue = angle;
                additional.SetSliderValue(angle);
            }
        }
    }

    /// <summary>
    /// Sign of the turn from fwd to targetDir about up: 1 or -1, or 0 when they are parallel.
    /// </summary>
    float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        if (dir > 0.0f)
        {
            return 1.0f;
        }
        else if (dir < 0.0f)
        {
            return -1.0f;
        }
        else
        {
            return 0.0f;
        }
    }
}
