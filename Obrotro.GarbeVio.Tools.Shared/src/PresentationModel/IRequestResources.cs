using System;

namespace Obrotro.GarbeVio.Tools.PresentationModel
{
    /// <summary>
    /// A view model that asks its view for resources (such as the templates of its pages) by key.
    /// </summary>
    public interface IRequestResources
    {
        event EventHandler<ResourceRequestEventArgs> RequestResource;
    }

    /// <summary>
    /// A request for the resource under Key; the view answers by setting Resource (null when it has
    /// none).
    /// </summary>
    public class ResourceRequestEventArgs : EventArgs
    {
        public ResourceRequestEventArgs(object key)
        {
            Key = key;
        }

        public object Key { get; private set; }

        public object Resource { get; set; }
    }
}
