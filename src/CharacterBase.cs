/// <summary>
/// Adds no members to Additional and serves as the base of Driver.
/// </summary>
public class CharacterBase : Additional
{
    
}
