/// <summary>
/// Why the player is back at the book. AliveBack, the default, is the only non-fatal reason.
/// </summary>
public enum BackToBookReason
{
    AliveBack,
    DeadDrowned,
    DeadWolf,
    DeadBalanceFailed,
    DeadCapeGliding,
    GameOverGoodEnding,
    GameOverBadEnding,
    IHaveNoIdeaWhatImDoing
}
