/// <summary>
/// Crown tier by value (0 bronze .. 2 gold: sprite numbers, PlayerPrefs, chest digits). COINS and
/// GEMS are the store's price codes 1 and 20 that StoreSkinController compares with. They follow
/// the tiers so that a tier's ToString() stays its tier name.
/// </summary>
public enum CrownType
{
    Bronze = 0,
    Silver = 1,
    Gold = 2,
    COINS = 1,
    GEMS = 20
}

public enum CrownMode
{
    defualt
}

/// <summary>
/// Chest kinds; Error (0) means no chest. ToString().ToLower() names the chest sprite.
/// </summary>
public enum TreasureType
{
    Error = 0,
    NeedPlayAnimation,
    Gold,
    Silver,
    Bronze,
    Magical,
    Spring
}

/// <summary>State of the chest panel.</summary>
public enum UIType
{
    gold,
    silver,
    bronze,
    wait,
    cd
}

public enum LotteryRewardType
{
    Money,
    TimeLimit,
    Forever
}

/// <summary>How the user holds a skin or tile: not at all, for good, or rented until a time.</summary>
public enum OwnedItemType
{
    NotOwned,
    Forever,
    RentTimeLimit
}

public enum ColorChangeType
{
    NotChange,
    ChangeColor,
    ColorRelation
}

public enum DisplayPlatformEnum
{
    iOS,
    Android,
    WebGL,
    All
}
