/*
 * Measures real time against a fixed limit in seconds using Time.realtimeSinceStartup, which is
 * unaffected by time scale. Start and stop each record one timestamp, the other properties derive
 * from the clamped elapsed time, and Reset clears both timestamps for reuse.
 */
using UnityEngine;

namespace GameCommon
{
    public class TimeLimit
    {
        private float limit;
        private float? startTime = null;
        private float? endTime = null;

        public TimeLimit(float seconds, float? startTime = null)
        {
            this.limit = seconds;
            this.startTime = startTime;
        }

        public float timeElapsed
        {
            get
            {
                // Zero before start, live while running, frozen once stopped, and never above the
                // limit: with limit 5, start 10 and now 17, min(7, 5) gives 5, so timeLeft is 0.
                return startTime == null
                    ? 0.0f
                    : endTime == null
                        ? Mathf.Min(Time.realtimeSinceStartup - startTime.Value, limit)
                        : Mathf.Min(endTime.Value - startTime.Value, limit);
            }
        }

        public float timeLeft
        {
            get
            {
                return limit - timeElapsed;
            }
        }

        public float progress
        {
            get
            {
                // For a 4-second limit 2 seconds in, this is 2 / 4 = 0.5.
                return timeElapsed / limit;
            }
        }

        public float seconds
        {
            get
            {
                return limit;
            }
        }

        public bool started
        {
            get
            {
                return startTime != null;
            }
        }

        public bool stopped
        {
            get
            {
                return endTime != null;
            }
        }

        public bool elapsed
        {
            get
            {
                return timeElapsed >= limit;
            }
        }

        public void StartTimer()
        {
            // Later calls keep the first start time, and only Reset allows a fresh start.
            if (startTime == null)
            {
                startTime = Time.realtimeSinceStartup;
            }
        }

        public void StopTimer()
        {
            if (endTime == null)
            {
                endTime = Time.realtimeSinceStartup;
            }
        }

        public void Reset()
        {
            startTime = null;
            endTime = null;
        }
    }
}
