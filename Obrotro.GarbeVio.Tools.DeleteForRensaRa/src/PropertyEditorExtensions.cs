/*
 * Attached properties that move keyboard focus when a WPF element loads and keep a selector's
 * selected item scrolled into view. InitialFocus focuses the element itself on Loaded.
 * InitialFocusName instead searches the element's visual descendants for one with that Name and
 * focuses it. Both routes end in SetInitialFocusInternal, where a SingleInitialFocus ancestor lets
 * only its first request through and records this in InitialFocusProcessed.
 * AutoScrollSelectedItemIntoView hooks a Selector's SelectionChanged and SizeChanged events to
 * bring the selected item's container into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Obrotro.GarbeVio.Tools.DeleteForRensaRa
{
    public static class PropertyEditorExtensions
    {
        /// <summary>
        /// When true, a Loaded handler is attached, so a focus attempt repeats each time the
        /// element raises Loaded unless a SingleInitialFocus ancestor blocks it.
        /// </summary>
        public static readonly DependencyProperty InitialFocusProperty =
            DependencyProperty.RegisterAttached(
                "InitialFocus",
                typeof(bool),
                typeof(PropertyEditorExtensions),
                new FrameworkPropertyMetadata(false, InitialFocusChanged));

        /// <summary>
        /// Names the visual descendant to focus on Loaded. Any non-null value attaches the handler,
        /// and setting it back to null detaches it.
        /// </summary>
        public static readonly DependencyProperty InitialFocusNameProperty =
            DependencyProperty.RegisterAttached(
                "InitialFocusName",
                typeof(string),
                typeof(PropertyEditorExtensions),
                new FrameworkPropertyMetadata(null, InitialFocusNameChanged));

        /// <summary>
        /// Set to true on the nearest SingleInitialFocus ancestor once it has let one request
        /// through; nothing in this class ever resets it.
        /// </summary>
        public static readonly DependencyProperty InitialFocusProcessedProperty =
            DependencyProperty.RegisterAttached(
                "InitialFocusProcessed",
                typeof(bool),
                typeof(PropertyEditorExtensions),
                new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty AutoScrollSelectedItemIntoViewProperty =
            DependencyProperty.RegisterAttached(
                "AutoScrollSelectedItemIntoView",
                typeof(bool),
                typeof(PropertyEditorExtensions),
                new FrameworkPropertyMetadata(false, AutoScrollSelectedItemIntoViewChanged));

        /// <summary>
        /// Marks a focus scope: beneath an element with this set, only the first enabled and
        /// visible request is allowed to proceed.
        /// </summary>
        public static readonly DependencyProperty SingleInitialFocusProperty =
            DependencyProperty.RegisterAttached(
                "SingleInitialFocus",
                typeof(bool),
                typeof(PropertyEditorExtensions),
                new FrameworkPropertyMetadata(false));

        public static bool GetInitialFocus(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(InitialFocusProperty);
        }

        public static void SetInitialFocus(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(InitialFocusProperty, value);
        }

        private static void InitialFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = d as FrameworkElement;

            if (frameworkElement == null)
            {
                return;
            }

            // Detaching on the old value before attaching on the new one keeps at most one Loaded
            // handler on an element.
            if (e.OldValue != null && (bool)e.OldValue)
            {
                DisconnectInitialFocus(frameworkElement);
            }

            if (e.NewValue != null && (bool)e.NewValue)
            {
                ConnectInitialFocus(frameworkElement);
            }
        }

        private static void ConnectInitialFocus(FrameworkElement frameworkElement)
        {
            frameworkElement.Loaded += InitialFocus_Loaded;
        }

        private static void DisconnectInitialFocus(FrameworkElement frameworkElement)
        {
            frameworkElement.Loaded -= InitialFocus_Loaded;
        }

        private static void InitialFocus_Loaded(object sender, RoutedEventArgs e)
        {
            SetInitialFocusInternal((UIElement)sender);
        }

        public static string GetInitialFocusName(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(InitialFocusNameProperty);
        }

        public static void SetInitialFocusName(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(InitialFocusNameProperty, value);
        }

        private static void InitialFocusNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = d as FrameworkElement;

            if (frameworkElement == null)
            {
                return;
            }

            // A change between two non-null names removes and re-adds the same handler. The
            // handler reads the current name when Loaded fires, so only the latest name is
            // searched.
            if (e.OldValue != null)
            {
                DisconnectInitialFocusName(frameworkElement);
            }

            if (e.NewValue != null)
            {
                ConnectInitialFocusName(frameworkElement);
            }
        }

        private static void ConnectInitialFocusName(FrameworkElement frameworkElement)
        {
            frameworkElement.Loaded += InitialFocusName_Loaded;
        }

        private static void DisconnectInitialFocusName(FrameworkElement frameworkElement)
        {
            frameworkElement.Loaded -= InitialFocusName_Loaded;
        }

        private static void InitialFocusName_Loaded(object sender, RoutedEventArgs e)
        {
            var dependencyObject = (DependencyObject)sender;

            var child = FindChild(dependencyObject, GetInitialFocusName(dependencyObject));

            // When no descendant has the name, focus is left unchanged.
            if (child != null)
            {
                SetInitialFocusInternal(child);
            }
        }

        public static bool GetInitialFocusProcessed(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(InitialFocusProcessedProperty);
        }

        public static void SetInitialFocusProcessed(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(InitialFocusProcessedProperty, value);
        }

        public static bool GetAutoScrollSelectedItemIntoView(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(AutoScrollSelectedItemIntoViewProperty);
        }

        public static void SetAutoScrollSelectedItemIntoView(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(AutoScrollSelectedItemIntoViewProperty, value);
        }

        private static void AutoScrollSelectedItemIntoViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = d as Selector;

            if (selector == null)
            {
                return;
            }

            if (e.OldValue != null && (bool)e.OldValue)
            {
                DisconnectAutoScrollSelectedItemIntoView(selector);
            }

            if (e.NewValue != null && (bool)e.NewValue)
            {
                ConnectAutoScrollSelectedItemIntoView(selector);
            }
        }

        private static void ConnectAutoScrollSelectedItemIntoView(Selector selector)
        {
            selector.SelectionChanged += AutoScrollSelectedItemIntoView_SelectionChanged;
            // SizeChanged is hooked as well, so the selection is brought back into view after the
            // control is resized.
            selector.SizeChanged += AutoScrollSelectedItemIntoView_SizeChanged;
        }

        private static void DisconnectAutoScrollSelectedItemIntoView(Selector selector)
        {
            selector.SelectionChanged -= AutoScrollSelectedItemIntoView_SelectionChanged;
            selector.SizeChanged -= AutoScrollSelectedItemIntoView_SizeChanged;
        }

        private static void AutoScrollSelectedItemIntoView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AutoScrollSelectedItemIntoViewInternal((Selector)sender);
        }

        private static void AutoScrollSelectedItemIntoView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AutoScrollSelectedItemIntoViewInternal((Selector)sender);
        }

        private static void AutoScrollSelectedItemIntoViewInternal(Selector selector)
        {
            var selectedItem = selector.SelectedItem;

            if (selectedItem != null)
            {
                // ContainerFromItem returns null when no container has been generated for the
                // item, as under virtualization, and then nothing is scrolled.
                var container = selector.ItemContainerGenerator.ContainerFromItem(selectedItem) as FrameworkElement;

                if (container != null)
                {
                    container.BringIntoView();
                }
            }
        }

        public static bool GetSingleInitialFocus(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(SingleInitialFocusProperty);
        }

        public static void SetSingleInitialFocus(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(SingleInitialFocusProperty, value);
        }

        private static FrameworkElement FindChild(DependencyObject parent, string childName)
        {
            // Depth-first search of the visual tree: each child is tested before its own
            // descendants and before later siblings, and the first match wins. Elements not yet in
            // the visual tree cannot be found.
            var count = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var frameworkElement = child as FrameworkElement;

                if (frameworkElement != null &&
                    frameworkElement.Name != null &&
                    frameworkElement.Name == childName)
                {
                    return frameworkElement;
                }

                frameworkElement = FindChild(child, childName);

                if (frameworkElement != null)
                {
                    return frameworkElement;
                }
            }

            return null;
        }

        private static void SetInitialFocusInternal(UIElement element)
        {
            // Disabled or hidden elements are skipped entirely and do not use up a
            // SingleInitialFocus scope.
            if (element.IsEnabled && element.Visibility == Visibility.Visible)
            {
                var parent = element as DependencyObject;

                // Walks up from the element itself to the nearest ancestor with
                // SingleInitialFocus; only that one scope is checked. A used scope ends the
                // request, otherwise the scope is marked used before any Focus call, so a request
                // that then fails still uses it up.
                while (parent != null)
                {
                    if (GetSingleInitialFocus(parent))
                    {
                        if (GetInitialFocusProcessed(parent))
                        {
                            return;
                        }

                        SetInitialFocusProcessed(parent, true);

                        break;
                    }

                    parent = VisualTreeHelper.GetParent(parent);
                }

                // For lists and trees, focus goes to the selected item's container when it exists,
                // otherwise to the control itself.
                var itemsControl = element as ItemsControl;

                if (itemsControl != null)
                {
                    object selectedItem = null;

                    if (itemsControl is Selector)
                    {
                        selectedItem = ((Selector)itemsControl).SelectedItem;
                    }
                    else if (itemsControl is TreeView)
                    {
                        selectedItem = ((TreeView)itemsControl).SelectedItem;
                    }

                    if (selectedItem != null)
                    {
                        var selectedItemContainer = (UIElement)itemsControl.ItemContainerGenerator.ContainerFromItem(selectedItem);

                        if (selectedItemContainer != null)
                        {
                            selectedItemContainer.Focus();

                            return;
                        }
                    }

                    element.Focus();

                    return;
                }

                var radioButton = element as RadioButton;

                if (radioButton != null)
                {
                    // A radio button takes focus only when checked. An unchecked or indeterminate
                    // one stays unfocused, though any scope above it was already marked used.
                    if (radioButton.IsChecked != null)
                    {
                        if (radioButton.IsChecked.Value)
                        {
                            element.Focus();
                        }
                    }

                    return;
                }

                // Any other element is focused directly.
                element.Focus();
            }
        }
    }
}
