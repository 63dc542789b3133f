namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// Interface for the defuffer to traverse.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ICircularBuffer<T>
    {
        /// <summary>
        /// Adds an item.
        /// </summary>
        /// <param name="item">The item.</param>
        void Add(T item);

        /// <summary>
        /// Gets the count of the items.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the last item, tail.
        /// </summary>
        /// <returns>The last index.</returns>
        T GetTail();

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        /// <value>The item.</value>
        T this[int index] { get; set; }

        /// <summary>
        /// Clears all items.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets or sets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        int Capacity { get; set; }
    }
}
