namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Interface to allow a seach to Filter object something that contains the Filter
    /// </summary>
    public interface IFilterEdit
    {
        /// <summary>
        /// Returns the _filter
        /// </summary>
        IFilter Filter { get; set; }
    }
}
