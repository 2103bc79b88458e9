namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Both values are set once in the constructor and cannot be changed from outside.
    /// </summary>
    public class Pair<T, U>
    {
        public Pair(T first, U second)
        {
            First = first;
            Second = second;
        }

        public T First { get; private set; }

        public U Second { get; private set; }
    }
}
