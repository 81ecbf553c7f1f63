/*
 * Timer is a one-shot countdown that registers itself with TimeManager when built and is advanced
 * by UpdateTimers. Start clears the count and sets it running. Once ElapsedTime reaches Interval,
 * Update sets Elapsed and stops the timer, and Elapsed stays true until the next Start or Stop.
 * For example, with an Interval of 500 and 16 ms frames, it elapses on the 32nd update, at 512 ms.
 */
using System;

namespace GalriTro.Time
{
    public class Timer : IDisposable
    {
        public Timer NextTimer;
        /// <summary>
        /// An Interval of 0 elapses on the first update after Start. The timer stays registered
        /// until Dispose unlinks it.
        /// </summary>
        public Timer(double Interval = 0)
        {
            this.Interval = Interval;
            TimeManager.AddTimer(this);
        }
        public void Dispose()
        {
            TimeManager.RemoveTimer(this);
        }

        public bool Elapsed { get; set; }
        public double Interval { get; set; }
        public double ElapsedTime { get; set; }
        public bool Running { get; set; }

        public void Update(double elapsedMilliseconds)
        {
            if (Running == true)
            {
                ElapsedTime += elapsedMilliseconds;
                if (ElapsedTime >= Interval)
                {
                    Elapsed = true;
                    Running = false;
                }
            }
        }
        public void Start()
        {
            Elapsed = false;
            Running = true;
            ElapsedTime = 0;
        }
        public void Stop()
        {
            Elapsed = false;
            ElapsedTime = 0;
            Running = false;
        }
    }
}
