/// <summary>
/// Notice-board kinds, parsed by BoardDao.
/// </summary>
public enum BoardType
{
    Text,
    Image
}

public enum BoardLinkType
{
    OpenUrl,
    OpenSkin,
    OpenTile,
    OpenColor
}

public enum BoardAppearenceType
{
    Once,
    Everystartup,
    Everyday
}
