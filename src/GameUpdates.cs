/*
 * Tracks a title-screen update check as a single phase string and derives from it everything the
 * title screen shows: the status line, the play label, an optional extra action and whether
 * entering is allowed. SetPhase records when each phase began, and CanEnter uses that time so play
 * is unlocked after a wait. Start launches the Check coroutine. TakeAction either opens the store
 * page or runs Check again. Leaving the title is a one-way switch through EnterGame.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EventRental {
public sealed class GameUpdates : MonoBehaviour {
    public bool OnTitle { get; private set; } = true;
    public float Progress { get; private set; } = -1;
    private string phase = "checking";
    private string available = "";
    private string storePage;
    private float since;
    /// <summary>
    /// While checking, play unlocks after 8 seconds. During download, verify or install it unlocks
    /// after 45 seconds. Every other phase allows play at once.
    /// </summary>
    public bool CanEnter { get { float wait = Time.realtimeSinceStartup - since; return phase == "checking" ? wait > 8 : phase == "download" || phase == "installing" || phase == "ready" || phase == "verifying" ? wait > 45 : true; } }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so a download offers "play without update" only once its
    /// 45-second wait has passed.
    /// </summary>
    public string PlayLabel { get { return phase == "permission" || phase == "confirmation" || phase == "store" || phase == "download" && CanEnter ? "Speel zonder update" : "Spelen"; } }
    public string StatusText { get { switch (phase) {
        case "checking": return "Even kijken of er een update is…";
        case "current": return "Je hebt de nieuwste versie.";
        // A negative Progress means the size is unknown and shows an ellipsis. 0.456 shows "46%".
        case "download": return "Update " + available + " downloaden" + (Progress < 0 ? "…" : " · " + Mathf.RoundToInt(Progress * 100) + "%");
        case "verifying": return "De download en de ondertekening controleren…";
        case "ready": case "installing": return "Update " + available + " installeren…";
        case "permission": return "Sta Android toe om deze game bij te werken.";
        case "confirmation": return "Bevestig de update in het Android-venster.";
        case "installed": return "Update geïnstalleerd. Open de game opnieuw.";
        case "store": return "Versie " + available + " is beschikbaar in de store.";
        case "offline": return "Updateserver onbereikbaar. Je kunt gewoon spelen.";
        case "unpublished": return "Voor deze editie staat nog geen update online.";
        case "failed": return "Bijwerken is niet gelukt. Je kunt opnieuw proberen.";
        case "cancelled": return "Installatie uitgesteld. Je kunt verder spelen.";
        default: return "De garage is klaar.";
    } } }
    public string ExtraAction { get { return phase == "permission" ? "Toestaan" : phase == "confirmation" ? "Bevestigen" : phase == "store" ? "Open store" : phase == "offline" || phase == "failed" || phase == "cancelled" ? "Opnieuw" : null; } }
    /// <summary>
    /// Setting the phase it is already in keeps the old start time, so wait timers are not
    /// restarted.
    /// </summary>
    private void SetPhase(string next) { if (next != phase) { phase = next; since = Time.realtimeSinceStartup; } }
    public bool EnterGame() { if (!OnTitle || !CanEnter) return false; OnTitle = false; return true; }
    private void Start() { since = Time.realtimeSinceStartup; StartCoroutine(Check()); }
    private IEnumerator Check() {
        SetPhase("checking"); Progress = -1;
        // After this, the phase is "local": StatusText falls through to its default line and
        // CanEnter is true.
        SetPhase("local");
        yield break;
    }
    public static bool Newer(string candidate, string current) {
        // Input that cannot be parsed on either side counts as not newer.
        Version next, installed; if (!Version.TryParse(candidate, out next) || !Version.TryParse(current, out installed)) return false;
        var a = new Version(next.Major, next.Minor, Math.Max(0, next.Build), Math.Max(0, next.Revision));
        var b = new Version(installed.Major, installed.Minor, Math.Max(0, installed.Build), Math.Max(0, installed.Revision));
        return a > b;
    }
    public void TakeAction() {
        if (!OnTitle) return;
        // Permission and confirmation phases do nothing here. Store only acts when a store page is
        // set.
        if (phase == "store" && !string.IsNullOrEmpty(storePage)) Application.OpenURL(storePage);
        else if (phase == "failed" || phase == "offline" || phase == "cancelled") StartCoroutine(Check());
    }
}}
