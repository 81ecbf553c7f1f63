/*
 * TimeManager keeps every Timer in one static singly linked list chained through NextTimer; each
 * Timer adds itself when it is built. UpdateTimers advances the timers in list order by the
 * frame's elapsed milliseconds. RemoveTimer unlinks one timer, and RemoveAll drops the head so no
 * timer is updated any more.
 */
using Microsoft.Xna.Framework;

namespace GalriTro.Time
{
    class TimeManager
    {
        private static Timer firstTimer;

        public static void AddTimer(Timer newTimer)
        {
            Timer timer = firstTimer;
            if (firstTimer != null)
            {
                while (timer.NextTimer != null)
                    timer = timer.NextTimer;
                timer.NextTimer = newTimer;
            }
            else
                firstTimer = newTimer;
        }

        public static void RemoveAll()
        {
            firstTimer = null;
        }

        public static void UpdateTimers(GameTime gameTime)
        {
            Timer timer = firstTimer;
            while(timer != null)
            {
                timer.Update(gameTime.ElapsedGameTime.TotalMilliseconds);
                timer = timer.NextTimer;
            }
        }

        /// <summary>
        /// Does nothing when the timer is not in the list. The removed timer keeps its own
        /// NextTimer link.
        /// </summary>
        public static void RemoveTimer(Timer timer)
        {
            if (firstTimer == null)
                return;
            if (firstTimer != timer)
            {
                Timer tempPoint = firstTimer;
                while (tempPoint.NextTimer != null && tempPoint.NextTimer != timer)
                    tempPoint = tempPoint.NextTimer;
                if (tempPoint.NextTimer != null)
                    tempPoint.NextTimer = tempPoint.NextTimer.NextTimer;
            }
            else
                firstTimer = firstTimer.NextTimer;
	    }
    }
}
