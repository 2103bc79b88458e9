using System;
using System.Windows;
using System.Windows.Controls;

namespace Obrotro.GarbeVio.Tools.PresentationModel.View
{
    /// <summary>
    /// A view: a user control whose DataContext is its view model. It answers the view model's
    /// resource requests from its own resources (and those above it), and calls OnViewInitialized
    /// once its markup is loaded.
    /// </summary>
    public class ViewControl : UserControl
    {
        public ViewControl()
        {
            DataContextChanged += OnDataContextChanged;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            OnViewInitialized();
        }

        /// <summary>
        /// Called once the view is initialized (its markup loaded).
        /// </summary>
        protected virtual void OnViewInitialized()
        {
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldViewModel = e.OldValue as IRequestResources;
            if (oldViewModel != null)
            {
                oldViewModel.RequestResource -= OnRequestResource;
            }

            var newViewModel = e.NewValue as IRequestResources;
            if (newViewModel != null)
            {
                newViewModel.RequestResource += OnRequestResource;
            }
        }

        private void OnRequestResource(object sender, ResourceRequestEventArgs e)
        {
            e.Resource = TryFindResource(e.Key);
        }
    }
}
