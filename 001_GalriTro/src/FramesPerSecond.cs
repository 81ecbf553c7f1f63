/*
 * Tracks frame rate from per-frame elapsed seconds, keeping each instantaneous rate in a capped
 * queue for averaging and adding up frame and time totals.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalriTro
{
    public class FramesPerSecond
    {
        public const int MAXIMUM_SAMPLES = 100;

        private Queue<float> _sampleBuffer = new Queue<float>();

        public long TotalFrames { get; private set; }
        public float TotalSeconds { get; private set; }
        public float AverageFramesPerSecond { get; private set; }
        public float CurrentFramesPerSecond { get; private set; }

        public void Update(float deltaTime)
        {
            // A delta of 0.016 seconds gives 62.5; a zero delta gives infinity under float
            // division.
            CurrentFramesPerSecond = 1.0f / deltaTime;

            _sampleBuffer.Enqueue(CurrentFramesPerSecond);

            // Until more than 100 samples have arrived, the average just mirrors the current rate.
            if (_sampleBuffer.Count > MAXIMUM_SAMPLES)
            {
                _sampleBuffer.Dequeue();
                AverageFramesPerSecond = _sampleBuffer.Average(i => i);
            }
            else
            {
                AverageFramesPerSecond = CurrentFramesPerSecond;
            }

            TotalFrames++;
            TotalSeconds += deltaTime;
        }
    }
}
