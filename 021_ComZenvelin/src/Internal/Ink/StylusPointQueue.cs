using System;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// A first-in first-out ring of stylus points whose entries can also be read and rewritten by
    /// position (0 is the oldest), so the builders can change pressures in place. It grows when
    /// full.
    /// </summary>
    public class StylusPointQueue
    {
        private StylusPoint[] items;
        private int head;

        public StylusPointQueue(int capacity)
        {
            items = new StylusPoint[Math.Max(capacity, 1)];
        }

        public int Count { get; private set; }

        public StylusPoint this[int index]
        {
            get { return items[(head + index) % items.Length]; }
            set { items[(head + index) % items.Length] = value; }
        }

        public void Enqueue(StylusPoint stylusPoint)
        {
            if (Count == items.Length)
            {
                StylusPoint[] larger = new StylusPoint[items.Length * 2];
                for (int i = 0; i < Count; i++)
                {
                    larger[i] = this[i];
                }
                items = larger;
                head = 0;
            }
            items[(head + Count) % items.Length] = stylusPoint;
            Count++;
        }

        public StylusPoint Dequeue()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("队列为空");
            }
            StylusPoint stylusPoint = items[head];
            head = (head + 1) % items.Length;
            Count--;
            return stylusPoint;
        }

        /// <summary>
        /// Replaces the content of stylusPoints with the queued points, oldest first.
        /// </summary>
        public void CopyToStylusPointCollection(StylusPointCollection stylusPoints)
        {
            stylusPoints.Clear();
            for (int i = 0; i < Count; i++)
            {
                stylusPoints.Add(this[i]);
            }
        }
    }
}
