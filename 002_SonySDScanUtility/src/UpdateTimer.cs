/*
 * Runs a callback once after a delay on a System.Timers.Timer. Start records the callback and arms
 * a one-shot timer. The Elapsed handler, attached once in the constructor, calls the callback on a
 * thread pool thread and ignores its bool result. If the callback throws, the handler logs the
 * exception and stops the timer. To run the callback again, Start must be called again.
 */
using System;
using System.Timers;

namespace Sony.SDScanUtility
{
    internal class UpdateTimer
    {
        private readonly object LockObject = new object();
        private Timer TimerObject = new Timer();
        private Func<bool> TimerEvent = null;
        private double TimerInterval1 = 0;

        public UpdateTimer()
        {
            TimerObject.Elapsed += new ElapsedEventHandler(TimeEventHndl);
        }

        /// <summary>
        /// Timer Start
        /// </summary>
        /// <param name="func">Timerイベント発生時の処理</param>
        /// <param name="interval1">Timerイベント間隔(ms)</param>
        public void Start(Func<bool> func, double interval1)
        {
            this.TimerInterval1 = interval1;
            this.TimerEvent = func;

            // Setting Interval to zero or less throws ArgumentException. AutoReset false makes the
            // timer fire only once per Start.
            TimerObject.Interval = interval1;
            TimerObject.AutoReset = false;
            TimerObject.Start();                // タイマースタート
        }

        /// <summary>
        /// Timer Stop
        /// </summary>
        public void Stop()
        {
            lock (LockObject)
            {
                TimerObject.Stop();                 // タイマーストップ
            }
        }

        /// <summary>
        /// Timerイベント処理
        /// </summary>
        /// <param name="source">イベント発生オブジェクト</param>
        /// <param name="ev">イベント情報</param>
        private void TimeEventHndl(object source, ElapsedEventArgs ev)
        {
            try
            {
                TimerEvent();
            }
            catch (Exception err)
            {
                TraceLib.Error(err);
                TimerObject.Stop();                 // タイマーストップ
            }
        }
    }

}
