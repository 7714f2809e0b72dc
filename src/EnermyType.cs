/// <summary>
/// Names enemy and boss phase events, from cannon types to entries, exits and transitions.
/// </summary>
enum EnermyType
{
    LowCannon,
    HighCannon,
    GroundCannon,
    FlyBBLEnter,
    KOFlyBBLEnter,
    KOFlyBBLExit,
    CartlingStart,
    CartlingEnd,
    WithHatToNoHat,
    NoHatToNacl,
    FinalEnergyFight,
    FinalEnergyExit,
    FlyHMYJEnter,
    KOFlyHMYJEnter,
    KOFlyHMYJExit
}
