namespace Obrotro.GarbeVio.Tools.Images
{
    /// <summary>
    /// The status icons shown beside a running action.
    /// </summary>
    public enum ImageId
    {
        Executing,
        Success,
        Failure
    }
}
