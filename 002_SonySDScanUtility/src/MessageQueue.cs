/*
 * A first-in-first-out queue of MessageData that producer threads and a consumer share: Enqueue,
 * Dequeue, DequeueAll and Clear each lock the collection's SyncRoot, and Enqueue also sets an
 * AutoResetEvent that a consumer blocks on through WaitOne. The event does not count, so three
 * enqueues before one wait release that wait only once, and a woken consumer should drain with
 * DequeueAll. The methods hide the base ones with new, so calls made through a Queue<MessageData>
 * reference skip the lock and the signal.
 */
using System.Collections.Generic;
using System.Threading;

namespace Sony.SDScanUtility
{
    /// <summary>
    /// メッセージキュー
    /// </summary>
    internal class MessageQueue : Queue<MessageData>
    {
        /// <summary>
        /// AutoResetEventインスタンス
        /// </summary>
        AutoResetEvent AutoResetEventInstance = new AutoResetEvent(false);

        /// <summary>
        /// メッセージデータを登録します。
        /// </summary>
        /// <param name="data">メッセージデータ。</param>
        public new void Enqueue(MessageData data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            lock (((System.Collections.ICollection)this).SyncRoot)
            {
                base.Enqueue(data);
                // Set inside the lock so a waiter cannot wake before the item is in the queue.
                AutoResetEventInstance.Set();
            }
        }

        /// <summary>
        /// キューから最も古いメッセージを取り出します。
        /// </summary>
        /// <returns>最も古いメッセージ</returns>
        public new MessageData Dequeue()
        {
            MessageData data = null;
            
            lock (((System.Collections.ICollection)this).SyncRoot)
            {
                data = base.Dequeue();
            }

            return data;
        }

        /// <summary>
        /// キューに存在する全てのメッセージを取得しキューを空にします。
        /// </summary>
        /// <returns>全てのメッセージ（古いものから順に格納された配列）</returns>
        public MessageData[] DequeueAll()
        {
            MessageData[] data = null;

            lock (((System.Collections.ICollection)this).SyncRoot)
            {
                data = this.ToArray();
                base.Clear();
            }

            return data;
        }

        /// <summary>
        /// メッセージデータをすべて破棄します。
        /// </summary>
        public new void Clear()
        {
            lock (((System.Collections.ICollection)this).SyncRoot)
            {
                base.Clear();
            }
        }
        /// <summary>
        /// メッセージデータが登録されたことを通知するシグナルを、
        /// 指定した時間だけ待機します。
        /// </summary>
        /// <param name="timeout">待機する時間間隔。</param>
        /// <returns>シグナルを受信した場合はtrueを返し、タイムアウトした場合はfalseを返します。</returns>
        public bool WaitOne(int timeout)
        {
            return AutoResetEventInstance.WaitOne(timeout);
        }
    }
}
