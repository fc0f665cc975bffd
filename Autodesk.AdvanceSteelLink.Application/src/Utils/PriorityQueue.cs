using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Queue that hands its items back lowest priority first; items of equal priority come back in
    /// the order they were queued. The priority is asked from the evaluator once, when the item is
    /// queued.
    /// </summary>
    public class PriorityQueue<TPriority, TItem> where TItem : class
    {
        private readonly SortedDictionary<TPriority, Queue<TItem>> _items = new SortedDictionary<TPriority, Queue<TItem>>();
        private int _count;

        public bool HasItems
        {
            get { return _count > 0; }
        }

        public void Enqueue(TItem item, IPriorityEvaluator<TPriority, TItem> evaluator)
        {
            TPriority priority = evaluator.GetPriority(item);

            Queue<TItem> queue = null;
            if (!_items.TryGetValue(priority, out queue))
            {
                queue = new Queue<TItem>();
                _items.Add(priority, queue);
            }

            queue.Enqueue(item);
            _count++;
        }

        /// <summary>
        /// Returns null when the queue is empty.
        /// </summary>
        public TItem Dequeue()
        {
            foreach (var pair in _items)
            {
                TItem item = pair.Value.Dequeue();
                if (pair.Value.Count == 0)
                    _items.Remove(pair.Key);

                _count--;
                return item;
            }

            return null;
        }

        public TItem Pop()
        {
            return Dequeue();
        }
    }
}
