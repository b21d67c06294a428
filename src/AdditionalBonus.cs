/// <summary>
/// A bonus a part gives to the parts whose flags match: value added to attribute, flat or in
/// percent.
/// </summary>
[System.Serializable]
public class AdditionalBonus
{
    public BonusType flags;
    public VehicleAttribute attribute;
    public bool isPercent;
    public bool removeOnDeath;
    public float value;
}
