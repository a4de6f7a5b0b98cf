using System.Collections.Generic;

/// <summary>
/// Raised when a spin's result is known. Handlers may raise delaySecs to hold the next spin while
/// they show the win.
/// </summary>
public delegate void SpinResultDelegate(ref float delaySecs, BigInteger totalWon, IEnumerable<Payline> lines, bool isScreenshot);
