/// <summary>
/// Holds a detail's key, slot type and size, and reads its rating and count from
/// Laboratory.labData; for a key absent there, every field keeps its default.
/// </summary>
public class StructedDetail
{
	public string key;
	public int rating;
	public BodySlot.Type type;
	public BodySlot.Size size;
    public PositionType position;
	public bool isMelee;
	public bool isControllable;
	public BodyBase.Type bodyType;
	public int count;


	public StructedDetail(string key, BodySlot.Type type, BodySlot.Size size)
	{
		if (Laboratory.labData.ContainsKey(key))
		{
			this.key = key;
			this.type = type;
			this.size = size;

			rating = (int)Laboratory.labData[key]["r"];
			count = (int)Laboratory.labData[key]["m"];
		}
	}
}
