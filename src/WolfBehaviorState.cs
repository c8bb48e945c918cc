/// <summary>
/// The wolf's states; each but None, Idle and Hidden runs as one coroutine of WolfBehavior.
/// </summary>
public enum WolfBehaviorState
{
    None,
    Idle,
    Hidden,
    PatrollingInArea,
    PerformingAggressiveAttack,
    SearchingForSuddenAppearance,
    SneakingTowardsThePlayer,
    GetHit,
    FleeOrRunAway
}
