using System;
using System.Windows.Forms;

namespace MileNia.GaltaRa
{
    /// <summary>
    /// Pulses the selection color: a timer moves SelectionCycle within 0..1 and asks the scenes to repaint
    /// </summary>
    public static class SelectionAnimator
    {
        private const float Step = 0.05f;
        private static Timer _timer;
        private static float _direction = 1;

        public static event EventHandler EntriesChanged;
        public static event EventHandler MediaChanged;

        /// <summary>
        /// The pulse of the selection color, 0..1
        /// </summary>
        public static float SelectionCycle { get; set; }

        public static void StartSceneRefreshTimer()
        {
            if (_timer == null)
            {
                _timer = new Timer { Interval = 40 };
                _timer.Tick += OnTick;
            }
            _timer.Start();
        }

        public static void StopSceneRefreshTimer()
        {
            if (_timer != null)
                _timer.Stop();
        }

        private static void OnTick(object sender, EventArgs e)
        {
            float next = SelectionCycle + _direction * Step;
            if (next > 1 || next < 0)
            {
                _direction = -_direction;
                next = SelectionCycle + _direction * Step;
            }
            SelectionCycle = Math.Min(1, Math.Max(0, next));

            if (EntriesChanged != null)
                EntriesChanged(null, EventArgs.Empty);
        }
    }
}
