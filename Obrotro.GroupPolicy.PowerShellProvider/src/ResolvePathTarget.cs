namespace Obrotro.GroupPolicy.PowerShellProvider
{
    /// <summary>
    /// What a path walk hands its visitor: the objects shown to the shell (setting objects, named
    /// wrappers, filters), or the model's own nodes and collections, which the changing verbs edit.
    /// </summary>
    internal enum ResolvePathTarget
    {
        ExternalObject,
        ModelObject
    }

    /// <summary>
    /// Ends a path walk early: thrown by a visitor's handler once it has what it needs, or when the
    /// pipeline is stopping; the walk catches it and skips its finishing step.
    /// </summary>
    internal class UserBreakException : System.Exception
    {
    }
}
