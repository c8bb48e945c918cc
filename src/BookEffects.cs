/// <summary>
/// Which book effect the sun shafts show; each picks its own culling mask.
/// </summary>
public enum BookEffects
{
    GodrayFX,
    ParticleFX,
    AllFX
}
