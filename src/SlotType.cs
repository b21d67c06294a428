/// <summary>
/// Slot type names compared with BodySlot.type.
/// </summary>
public static class SlotType
{
    public const BodySlot.Type Dummy = BodySlot.Type.Dummy;
}
