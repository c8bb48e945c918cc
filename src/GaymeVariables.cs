/*
 * Keeps game-wide state in static members that any object can read or set. It also turns the tag
 * of a fatal collider into a reason for going back to the book: IsTagFatal decides whether a tag
 * is fatal, and FatalTagToBookReason picks the reason.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GaymeVariables
{
    public static bool BackToMainMenuButtonActivated = false;

    public static string[] FatalTags = { "Water", "Wolf", "Finale" };

    /* INVENTORY */
    // static so you dont have to pass the character controller to interacting objects
    public static bool HasCape { get; set; }
    public static float LastTimeCapeGliding { get; set; }
    public static float LastTimeBalancing { get; set; }
    public static bool HasKey { get; set; }
    public static bool BlockAllInput { get; set; }
    public static bool HasDawn { get; set; }
    public static bool HasLight { get; set; }
    public static bool IsBalancing { get; set; }
    public static bool IsCapeGliding { get; set; }
    public static bool HasModifiedTime { get; set; }
    private static Dictionary<string, int> df;

    private static readonly float BALANCE_TIMEOUT = 12f;

    public static bool IsTagFatal(string tag)
    {
        return FatalTags.Contains(tag);
    }

    public static BackToBookReason FatalTagToBookReason(string tag)
    {
        switch (tag)
        {
            case "Water":
                // A water hit within BALANCE_TIMEOUT seconds of the last recorded balance counts
                // as a failed balance. With the last balance at 100 s, a hit at 110 s gives 10 <
                // 12 and DeadBalanceFailed, while a hit at 113 s gives DeadDrowned.
                return Time.time - LastTimeBalancing < BALANCE_TIMEOUT ?
                    BackToBookReason.DeadBalanceFailed : BackToBookReason.DeadDrowned;
            case "Wolf":
                return BackToBookReason.DeadWolf;
            case "Finale":
                return HasModifiedTime ?
                    BackToBookReason.GameOverGoodEnding : BackToBookReason.GameOverBadEnding;
            default:
                return BackToBookReason.IHaveNoIdeaWhatImDoing;
        }
    }
}
