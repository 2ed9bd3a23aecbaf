/// <summary>
/// Holds five compile-time string constants, one for each floor from 1 to 5.
/// </summary>
public static class GPGSIds {
    /// <summary>
    /// Being const, each value is baked into calling code at compile time, so callers must be
    /// rebuilt after a change.
    /// </summary>
    public const string achievement_floor_1 = "ACHIEVEMENT_FLOOR_1_ID";
    public const string achievement_floor_2 = "ACHIEVEMENT_FLOOR_2_ID";
    public const string achievement_floor_3 = "ACHIEVEMENT_FLOOR_3_ID";
    public const string achievement_floor_4 = "ACHIEVEMENT_FLOOR_4_ID";
    public const string achievement_floor_5 = "ACHIEVEMENT_FLOOR_5_ID";
}
