/*
 * Holds a 16-bit analog level kept within Min and Max, and changes it by press-and-hold raise or
 * lower, by a direct set, or by a timed ramp, reporting each change through onAnalog. Value and
 * timer state are guarded by lockHandle; each write counts up iWriteCount, and cALogCommit, run
 * outside the lock, invokes onAnalog with the latest value until the reported count catches up,
 * while iIndicationBusy lets one thread deliver at a time. Timers are cancelled by bumping
 * iTimerReference: each callback keeps the reference it was created with and returns if that no
 * longer matches, so Stop, a new press or a new ramp silences older timers already in flight.
 * Static helpers convert between percent and the 0 to 65535 analog range.
 */
using System;
using System.Threading;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECAnalog : IDisposable
    {
        //
        // EVENTS
        public event SOLNOTECAnalogChanged onAnalog;

        //
        // CONSTANTS
        public const ushort Crestron1Percent = 0x292; // 658
        public const ushort Crestron99Percent = 99 * Crestron1Percent; // 65142
        public const ushort Crestron0Percent = 0x000;
        /// <summary>
        /// Full scale is 0xFFFF rather than 100 × 658 = 65800, which would not fit in a ushort.
        /// </summary>
        public const ushort Crestron100Percent = 0xFFFF;

        //
        // ATTRIBUTES
        private readonly object lockHandle = new object();

        /// <summary>
        /// Receives exceptions thrown by onAnalog handlers, so a failing handler does not break
        /// delivery.
        /// </summary>
        public System.Action<string, Exception> onException;

        private ushort uMin;
        private ushort uMax;
        private ushort uTimeInc;
        /// <summary>
        /// Delay before auto-repeat starts, and below it the repeat interval; both are timer
        /// intervals in milliseconds.
        /// </summary>
        private ushort uTimeStart;
        private ushort uValue;

        private System.Timers.Timer tHandle;
        /// <summary>
        /// Generation counter for timers; cTimerEmpty bumps it, and callbacks holding an older
        /// value do nothing.
        /// </summary>
        private int iTimerReference;
        /// <summary>
        /// iWriteCount counts writes and iIndicationCount the last write reported; when they are
        /// equal there is nothing to report.
        /// </summary>
        private int iWriteCount;
        private int iIndicationCount;
        /// <summary>
        /// 0 means no delivery is running, 1 means a thread is inside cALogCommit delivering;
        /// changed with Interlocked and Volatile.
        /// </summary>
        private int iIndicationBusy;

        //
        // PROPS
        public SOLNOTECAnalog()
        {
            Min = 0;
            // Limits default to 0 to 100, so by default steps move through that range rather than
            // the full analog scale.
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        public ushort Min { get => uMin; set => uMin = value; }

        public ushort Max { get => uMax; set => uMax = value; }

        public ushort incrementTimer { get => uTimeInc; set => uTimeInc = value; }

        public ushort startTimer { get => uTimeStart; set => uTimeStart = value; }

        public ushort uShortValue
        {
            get
            {
                lock (lockHandle) return uValue;
            }
            set
            {
                lock (lockHandle) uValue = value;
            }
        }
        public override string ToString() => String.Format("{0} value:{1}", base.ToString(), uShortValue);

        //
        // API
        public void Raise(bool press)
        {
            // A press steps once right away and then auto-repeats; a release stops any running
            // timer.
            if (press) cALog(true);
            else Stop();
        }

        public void Lower(bool press)
        {
            if (press) cALog(false);
            else Stop();
        }

        public void updateAnalog(UInt16 analog)
        {
            lock (lockHandle)
            {
                // Writes the value exactly as given, without applying Min or Max.
                cALog(analog);
            }

            cALogCommit();
        }

        public void Stop()
        {
            lock (lockHandle)
            {
                cTimerEmpty();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public void Ramp(UInt16 target)
        {
            lock (lockHandle)
            {
                // Cancels any press or earlier ramp before the current value is read.
                cTimerEmpty();

                UInt16 uCurrent = uValue;

                if (target == uCurrent)
                {
                     // An unchanged target still counts as a write, so onAnalog reports the value
                     // again.
                     cALog(target);
                }
                else
                {
                    // Aims for about 2 seconds in total; for 0 to 100, 2000 / 100 = 20 ms per
                    // step, which is under 150, so iSteps = round(7.5) + 1 = 9 and each 150 ms
                    // tick moves 9 steps; for 0 to 10, each 200 ms tick moves one step.
                    Double dRamp = (2000d / (Math.Abs(target - uCurrent)));
                    int iSteps = 1;

                    if (dRamp < 150)
                    {
                        iSteps = (int)Math.Round(150 / dRamp) + 1;
                        dRamp = 150;
                    }

                    Boolean bUp = target > uCurrent;
                    // Taken after cTimerEmpty, so it matches the current generation until the next
                    // cancel.
                    int iLocalTimerReference = iTimerReference;
                    tHandle = new System.Timers.Timer(dRamp);
                    tHandle.AutoReset = true;
                    tHandle.Elapsed += delegate (Object o, ElapsedEventArgs e)
                    {
                        lock (lockHandle)
                        {
                            if (iLocalTimerReference != iTimerReference) return;

                            for (int i = 0; i < iSteps; i++)
                            {
                                // Each step moves by 1 toward the target, and the ramp ends there
                                // or at a limit.
                                if (!cAIncremental(bUp) || uValue == target)
                                {
                                    cTimerEmpty();
                                    break;
                                }
                            }
                        }

                        // Delivered outside the lock, so handlers may call back into this class.
                        cALogCommit();
                    };

                    tHandle.Start();
                    // Returns without the final commit, since nothing has been written yet; ticks
                    // commit their own writes.
                    return;
                }
            }

            cALogCommit();
        }

        //
        // FUNCTIONS
        public static ushort ToCrestron(int percentage) => percentage <= 0 ? Crestron0Percent : percentage >= 100 ? Crestron100Percent : (ushort)(percentage * Crestron1Percent);
        /// <summary>
        /// Rounds to the nearest percent: 32900 / 658 + 0.5 gives 50, and 65142 gives 99; only
        /// 65535 gives exactly 100.
        /// </summary>
        public static ushort FromCrestron(ushort analog) => analog == Crestron100Percent ? (ushort)100 : (ushort)((float)analog / Crestron1Percent + 0.5F);
        /// <summary>
        /// Maps linearly from the input range to the output range, and returns outLow for an empty
        /// input range instead of dividing by zero; the result is cast to short, which drops the
        /// fraction.
        /// </summary>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh) => inHigh == inLow ? outLow : (short)((float)(value - inLow) / (inHigh - inLow) * (outHigh - outLow) + outLow);

        public ushort IncrementCrestron(ushort percentage)
        {
            // Steps by one, bounded by this instance's Max; DecrementCrestron does the same
            // against Min.
            if (percentage < Max) percentage++;

            return percentage;
        }
        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage > Min) percentage--;

            return percentage;
        }

        //
        // LOCAL
        private void cALog(Boolean bOn)
        {
            lock (lockHandle)
            {
                // A new press replaces any earlier timer before stepping once.
                cTimerEmpty();

                if (cAIncremental(bOn))
                {
                    int iLocalTimerReference = iTimerReference;
                    // One-shot hold delay, raised to at least 1 ms because a timer interval must
                    // be positive.
                    tHandle = new System.Timers.Timer(Math.Max((int)uTimeStart, 1));
                    tHandle.AutoReset = false;
                    tHandle.Elapsed += delegate (Object o, ElapsedEventArgs e)
                    {
                        lock (lockHandle)
                        {
                            if (iLocalTimerReference != iTimerReference) return;

                            // After the delay, one more step is taken and, if the limit is not
                            // reached, a repeating timer takes over at the increment rate.
                            if (cAIncremental(bOn))
                            {
                                tHandle = new System.Timers.Timer(uTimeInc);
                                tHandle.AutoReset = true;
                                tHandle.Elapsed += delegate (Object o1, ElapsedEventArgs e1)
                                {
                                    lock (lockHandle)
                                    {
                                        if (iLocalTimerReference != iTimerReference) return;

                                        // The repeat ends at the limit, or stops doing anything
                                        // once a newer press or Stop changes the generation.
                                        if (!cAIncremental(bOn)) cTimerEmpty();
                                    }

                                    cALogCommit();
                                };
                                tHandle.Start();
                            }
                            else
                            {
                                cTimerEmpty();
                            }
                        }

                        cALogCommit();
                    };

                    tHandle.Start();
                }
            }

            cALogCommit();
        }

        private Boolean cAIncremental(Boolean bAdd)
        {
            UInt16 uCurrent = uValue;

            // Moves by one toward the direction, bounded by Max or Min; a value above Max, as
            // updateAnalog allows, is set back to Max by the first up step.
            UInt16 uNext = bAdd ? (uCurrent < uMax ? (UInt16)(uCurrent + 1) : uMax) : (uCurrent > uMin ? (UInt16)(uCurrent - 1) : uMin);

            cALog(uNext);
            // True while another step is still possible; for Max 100, going up from 99 writes 100
            // and returns false, so callers stop their timers.
            return bAdd ? uNext < uMax : uNext > uMin;
        }

        private void cALog(UInt16 analog)
        {
            // Callers hold lockHandle; the count is what tells cALogCommit there is something new
            // to report.
            uValue = analog;
            iWriteCount++;
        }

        private void cTimerEmpty()
        {
            // Bumped even when no timer exists, so any callback already queued is invalidated.
            iTimerReference++;

            if (tHandle == null) return;
            tHandle.Stop();
            tHandle.Dispose();
            tHandle = null;
        }

        private void cALogCommit()
        {
            while (true)
            {
                // Another thread is delivering; it will pick up this write in its loop or in the
                // check after it.
                if (Interlocked.CompareExchange(ref iIndicationBusy, 1, 0) != 0) return;

                try
                {
                    while (true)
                    {
                        UInt16 uIndication;

                        lock (lockHandle)
                        {
                            if (iWriteCount == iIndicationCount) break;

                            iIndicationCount = iWriteCount;
                            // Only the latest value is reported, so fast writes between deliveries
                            // collapse into one notification.
                            uIndication = uValue;
                        }

                        //
                        // scope of lock
                        try
                        {
                            onAnalog?.Invoke(uIndication);
                        }
                        catch (Exception e)
                        {
                            onException?.Invoke("cALogCommit(onAnalog)", e);
                        }
                    }
                }
                finally
                {
                    Volatile.Write(ref iIndicationBusy, 0);
                }

                lock (lockHandle)
                {
                    // Checked again after the busy flag is cleared, so a write that lands between
                    // the inner break and the reset is still delivered.
                    if (iWriteCount == iIndicationCount) break;
                }
            }
        }
    }
}
