/// <summary>
/// Colour state of a letter space or slot.
/// </summary>
public enum SpaceColor
{
    Yellow,
    Green,
    Blue,
    Red,
    Black
}
