/*
 * A damage number appears at the hit point, drifts at a constant speed every frame and destroys
 * itself after lifeSpan seconds.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class FlyDamage : MonoBehaviour
{
  public Vector2 speed;
  public float lifeSpan;
  public Color critColor;
  public Color armorColor;
  public Color acidColor;
  public Text text;

  public void Init(Vector3 hitPosition, float damage, bool isCrit, bool hasArmor, DamageType dType = DamageType.Physical)
  {
    transform.position = hitPosition;
    // Negative damage shows evasion and zero shows miss. Positive damage is rounded with a floor
    // of 1, so 0.3 shows 1 and 12.6 shows 13.
    text.text = 
      damage < 0f ? Localization.Get("evasion") : 
      damage > 0f ? Mathf.Round(damage < 1f ? 1f : damage).ToString() : Localization.Get("miss");

    if (damage > 0)
    {
      if (dType == DamageType.Acid)
      {
        text.color = acidColor;
      }
      else
      {
        // The crit colour takes priority over the armour colour; otherwise the prefab's colour
        // stays.
        text.color = isCrit ? critColor : hasArmor ? armorColor : text.color;
      }
    }
    
    Destroy(gameObject, lifeSpan);
  }

  private void Update()
  {
    transform.position = new Vector3(transform.position.x + speed.x * Time.deltaTime,
         transform.position.y + speed.y * Time.deltaTime, transform.position.z);
  }
}
