namespace Obrotro.GroupPolicy.DataModel
{
    /// <summary>
    /// A document group and its position, as Scope.Refresh pairs them.
    /// </summary>
    internal class IndexedGroup<T1, T2>
    {
        public IndexedGroup(T1 index, T2 group)
        {
            this.index = index;
            this.group = group;
        }

        public T1 index { get; private set; }

        public T2 group { get; private set; }
    }
}
