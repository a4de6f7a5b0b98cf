/*
 * Runs the machine's audio, lights and win effects through the spin start, spinning and result
 * events of SlotMachReelMgr. It subscribes in Start and unsubscribes in OnDestroy. On a win,
 * onStopped sets up the result. It hands the paylines to the payline renderer, may show the
 * big-win display and sets the coin particle rate from the win size. Time it needs is added to the
 * caller's waitTime. It then starts winnerRoutine, which may run slow motion and save a screenshot
 * before resetting time scale, sound and lights. On screenshot passes the shown paylines are
 * stored in linesTemp in onStopped and put back at the end of winnerRoutine.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.IO;

using MiniJSON;
using UnityEngine;

public class SlotMachVisuals : MonoBehaviour
{
    public float SlowMoDuration;
    public float SlowMoTimeScale;

    public float MinCoinFxSecs;
    public float MaxCoinFxSecs;
    public int MinCoinsPerSec;
    public int MaxCoinsPerSec;

    public Camera FlashCam;
    public AudioSource PlayOnCameraFlash;
    public PhotoSaveAnimation FlashCamSaveAnim;
    public SlotMachPaylineRenderer WinningPaylineRenderer;
    public ParticleSystem WinParticles;

    public LightManager Lights;
    public GameObject GlobalMultDisplay;
    public AudioSource PlayOnStart;
    public AudioSource PlayWhileSpinning;
    public AudioSource PlayOnStop;
    public AudioSource PlayOnWin;
    public AudioSource PlayOnMatch5;
    public WheelEarnAnimation WheelReelAnimation;
    public BigWinDisplay BigWinnerDisplay;
    public GameObject NewMemsBlinker;

    private SlotMach machine;
    private List<Payline> linesTemp = new List<Payline>();
    public SlotMach Machine { get { return machine != null ? machine : machine = base.GetComponent<SlotMach>(); } }

    internal float GetSigmoidForWinnings(BigInteger amountWon)
    {
        // Integer division of BigInteger, so fractional bet multiples are dropped. x = multiple /
        // 1000 and the result x/(1+x) is in [0,1). Example: 500 × bet gives 0.5/1.5 ≈ 0.33.
        var betMult = amountWon / Machine.BetAmount;
        var x = float.Parse(betMult.ToString()) / 1000f;
        return x / (1 + x);
    }

    void Start()
    {
        SlotMachReelMgr.OnStart += onStart;
        SlotMachReelMgr.OnReelsSpinning += onSpinning;
        SlotMachReelMgr.OnSpinResult += onStopped;

        if (BigWinnerDisplay == null)
        {
            BigWinnerDisplay = GetComponentsInChildren<BigWinDisplay>(true)[0];
        }

        GlobalMultDisplay.SetActive(false);
    }

    void OnDestroy()
    {
        SlotMachReelMgr.OnStart -= onStart;
        SlotMachReelMgr.OnReelsSpinning -= onSpinning;
        SlotMachReelMgr.OnSpinResult -= onStopped;
    }

    private void onStart(SlotMachReelMgr reelMgr)
    {
        if (Lights != null)
        {
            Lights.SetMode(LightManager.Modes.Rotate, 0.1f, 0.5f);
        }

        if (PlayOnWin.isPlaying)
            PlayOnWin.Stop();
        if (PlayOnMatch5.isPlaying)
            PlayOnMatch5.Stop();
        PlayOnStart.Play();
        // Adds this machine's start time segment to the reel manager's delay before spinning.
        reelMgr.SpinDelaySecs += Machine.GetSpinTimeSegment(true, false, false);
    }

    private void onSpinning(SlotMachReelMgr reelMgr)
    {
        PlayWhileSpinning.Play();

        // Emptying the list makes the renderer hide every line on its next Update.
        WinningPaylineRenderer.WinningPaylines.Clear();
    }

    private void onStopped(ref float waitTime, BigInteger winTotal, IEnumerable<Payline> paylinesHit, bool isScreenshot)
    {
        PlayWhileSpinning.Stop();

        if (WheelReelAnimation != null && Machine.Reels.GetScattersOnBoard() >= Machine.Defs.ScattersNeededForWheel)
        {
            WheelReelAnimation.Animate(Machine.Reels);

            // waitTime is passed by ref, so each addition lengthens the caller's wait before the
            // next step.
            waitTime += WheelReelAnimation.AnimationDuration;
        }

        if (isScreenshot)
        {
            linesTemp.Clear();
            // Saves the current lines so winnerRoutine can restore them after the screenshot pass.
            linesTemp.AddRange(WinningPaylineRenderer.WinningPaylines);
            WinningPaylineRenderer.WinningPaylines.Clear();
        }

        if (PlayOnStop != null && !isScreenshot)
        {
            PlayOnStop.Play();
        }

        if (winTotal < 1)
        {
            // no anims if we lost
            if (Lights != null)
            {
                Lights.SetMode(LightManager.Modes.Random, 1, 0.3f);
                Lights.TurnOn(true);
            }
            if (isScreenshot)
            {
                Debug.LogWarning("isScreenshot=true, but State wasn't a winning spin? winTot=" + winTotal + ", state=" + Machine.State);
            }
            return;
        }

        if (Lights != null)
        {
            Lights.SetMode(LightManager.Modes.Toggle, 0.05f, 0.5f);
        }

        WinningPaylineRenderer.WinningPaylines.AddRange(paylinesHit);
        // Called directly so the lines are drawn now rather than on the renderer's next frame.
        WinningPaylineRenderer.Update();

        foreach (var pl in paylinesHit)
        {
            Machine.Reels.AnimateSymbolsOnPayline(pl);
        }
            
        int lastMatchLen;
        char matchSym;
        bool playMatch5 = false;

        foreach (var pl in paylinesHit)
        {
            // The first payline matching 5 or more symbols plays the Match5 sound, except on
            // screenshot passes.
            lastMatchLen = pl.GetMatchLength(Machine.Reels, out matchSym);
            if (lastMatchLen >= 5)
            {
                playMatch5 = true;
                if (!isScreenshot)
                {
                    PlayOnMatch5.Play();
                }
                break;
            }
        }

			// Whether the big-win display runs is decided by size alone: the win must be at least
			// 5 × TotalBetAmount and 10 × BetAmount. Example: bet 10 with total bet 50 needs 250.
			playMatch5 = (winTotal >= Machine.TotalBetAmount * 5L) && (winTotal >= Machine.BetAmount * 10L);
        if (isScreenshot)
        {
            // is screenshot, will animate later
            playMatch5 = true;
        }

        if (playMatch5)
        {
            var haveMulti = RewardedMultiplier.Inst != null && RewardedMultiplier.Inst.IsMultiplierActive();

			// With a rewarded multiplier active, half the total is shown and Animate is told about
			// the multiplier.
			BigWinnerDisplay.DisplayAmount = haveMulti ? winTotal / 2 : winTotal;
            var origFadeIn = BigWinnerDisplay.FadeInTime;
            if (isScreenshot)
            {
                // Near-zero fade so the amount is visible at once for the screenshot. The old
                // value is put back right after Animate is called.
                BigWinnerDisplay.FadeInTime = 0.0000001f;
            }
            // show $$
            BigWinnerDisplay.Animate(haveMulti);
            BigWinnerDisplay.FadeInTime = origFadeIn;
        }

        var sig = GetSigmoidForWinnings(winTotal);
        var secs = Mathf.Lerp(MinCoinFxSecs, MaxCoinFxSecs, sig);

        var em = WinParticles.emission;
        em.rate = new ParticleSystem.MinMaxCurve(Mathf.Lerp(MinCoinsPerSec, MaxCoinsPerSec, sig));
        if (isScreenshot)
        {
            // Runs two thirds of the effect at once, then shrinks the wait to almost nothing.
            WinParticles.Simulate(secs * (2f / 3f));
            secs = 0.00001f;
        }
        waitTime += secs;

        var isShotNow = isScreenshot;
        long curTimeTicks = 0L;
        if (!isScreenshot && playMatch5)
        {
            // The round trip through JSON gives SlotPlayerData its own dictionary built from the
            // live state.
            var x = Json.Deserialize(Json.Serialize(Machine.State.Data)) as Dictionary<string, object>;
            var pd = new SlotPlayerData(x);
            curTimeTicks = pd.UpdateTimeTicks;
            // From here isScreenshot means whether this win was accepted as a memory to capture
            // during winnerRoutine.
            isScreenshot = SaveDataMgr.Inst.AddPossibleMemory(pd);
            if (isScreenshot && NewMemsBlinker)
            {
                NewMemsBlinker.SetActive(true);
            }

            Debug.Log("screenshot? " + isScreenshot);
        }
        // Slow motion runs only for big wins that did not arrive as a screenshot pass.
        StartCoroutine(winnerRoutine(secs, curTimeTicks, playMatch5 && !isShotNow, isScreenshot));
    }

    private IEnumerator winnerRoutine(float secs, long timestamp, bool slowMo, bool isScreenshot)
    {
        WinParticles.Play();
        PlayOnWin.Play();

        float realTimeStart = Time.realtimeSinceStartup;
        float start = Time.time;
        // only kick off slow-mo after the $$ has faded in and paused.
        float slowmostart = Mathf.Min(BigWinnerDisplay.FadeInTime * 0.8f, secs * 0.5f);
        Debug.Log("secs=" + secs + ", start=" + start + ", rtStart=" + realTimeStart + ", slowStart=" + slowmostart);
        do
        {
            yield return null;
            if (!slowMo || Machine.Reels.FastStopSpin)
                continue;
            var realSecs = Time.realtimeSinceStartup - realTimeStart;
            if (realSecs >= slowmostart && realSecs < (slowmostart + SlowMoDuration))
            {
                Time.timeScale = SlowMoTimeScale;
                // fixedDeltaTime is scaled with timeScale from the 0.02 base so physics steps keep
                // pace with the slowed clock.
                Time.fixedDeltaTime = 0.02f * SlowMoTimeScale;
            }
            else if (realSecs > slowmostart)
            {
                if (isScreenshot)
                {
                    // The screenshot is taken once, after the slow-motion window. The flag is
                    // cleared so it does not repeat.
                    yield return StartCoroutine(takeInlineScreenshot(timestamp));
                    isScreenshot = false;
                }
                Time.timeScale = 1;
                Time.fixedDeltaTime = 0.02f;
            }
        } while ((Time.time - start < secs) && !Machine.Reels.FastStopSpin);

        // ready for next spin
        Time.timeScale = 1 ;
        Time.fixedDeltaTime = 0.02f;
        PlayOnWin.Stop();
        WinParticles.Stop();

        if (Lights != null)
        {
            Lights.SetMode(LightManager.Modes.Random, 0.5f, 0.6f);
            Lights.TurnOn(true);
        }

        // Still true on screenshot passes, where slowMo is off and no inline shot cleared it, so
        // the saved lines come back.
        if (isScreenshot)
        {
            WinningPaylineRenderer.WinningPaylines.Clear();
            WinningPaylineRenderer.WinningPaylines.AddRange(linesTemp);
        }
        if (isScreenshot)
        {
            FlashCam.gameObject.SetActive(false);
        }
    }

    private IEnumerator takeInlineScreenshot(long timestamp)
    {
        PlayOnCameraFlash.Play();
        FlashCam.gameObject.SetActive(true);
        // Waits one frame so the flash camera renders before the capture.
        yield return null;

        Debug.Log("Taking screenshot...");
        var toSave = TakeScreenshotHelper.Instance.SaveCurrentScreen(timestamp);
        FlashCam.gameObject.SetActive(false);
        yield return null;

        var filepath = TakeScreenshotHelper.GetFilenameFor(timestamp);
        try
        {
            // The file name comes from the timestamp. A write failure is logged and skips the save
            // animation.
            File.WriteAllBytes(filepath, toSave.EncodeToPNG());
            Debug.Log("SCREENSHOT SUCCESS! t=" + timestamp + ", path=" + filepath);
        }
        catch (Exception err)
        {
            Debug.LogError("Unable to save screenshot, actually: " + err);
            // No save animation for a picture that was not saved.
            yield break;
        }
        yield return null;

        FlashCamSaveAnim.Animate();
        yield break;
    }
}
