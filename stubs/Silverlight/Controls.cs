// Stand-in for Silverlight's controls (System.Windows.Controls and .Primitives): templates applied
// from Themes/generic.xaml, buttons with commands, text and check boxes, selectors, panels.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public class ControlTemplate : FrameworkTemplate
    {
    }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null));
        /// <summary>
        /// A plain property here. Unlike Silverlight, a control does not become disabled when a
        /// parent control is disabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        private Dictionary<string, object> templateNames;
        private FrameworkElement templateRoot;

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        protected object DefaultStyleKey { get; set; }

        /// <summary>
        /// Builds the template (the control's own, else the one of the Style for DefaultStyleKey in
        /// Themes/generic.xaml of that type's assembly) and calls OnApplyTemplate. False when
        /// there is no template or it was already applied.
        /// </summary>
        public bool ApplyTemplate()
        {
            // The first built template is kept for good, so a Template set later is never built.
            // Silverlight rebuilds the visual tree on the next ApplyTemplate after the template
            // changes.
            if (templateRoot != null)
            {
                return false;
            }
            if (Template == null && DefaultStyleKey is Type key)
            {
                Style style = XamlReader.GenericResources(key.Assembly).Values.OfType<Style>().FirstOrDefault(s => s.TargetType == key);
                foreach (Setter setter in style?.Setters ?? new List<Setter>())
                {
                    if (!HasLocalValue(setter.Property))
                    {
                        SetValue(setter.Property, setter.Value);
                    }
                }
            }
            if (Template == null)
            {
                return false;
            }
            templateNames = new Dictionary<string, object>();
            templateRoot = Template.Build(templateNames);
            templateRoot?.SetParent(this);
            OnApplyTemplate();
            return true;
        }

        public virtual void OnApplyTemplate()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return templateNames != null && templateNames.TryGetValue(childName, out object child) ? child as DependencyObject : null;
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return templateRoot == null ? Enumerable.Empty<FrameworkElement>() : new[] { templateRoot }; }
        }
    }

    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    /// <summary>Text typed into the box is its Text; a TwoWay binding pushes it to the source.</summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public event TextChangedEventHandler TextChanged;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextBox)d).TextChanged?.Invoke(d, new TextChangedEventArgs());
        }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    /// <summary>A list of child elements whose parent is set as they are added.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only insertion sets the parent. Removing or replacing an element leaves its parent as it
        /// was, whereas Silverlight detaches a removed child.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            (item as FrameworkElement)?.SetParent(owner);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.OfType<FrameworkElement>(); }
        }
    }

    /// <summary>
    /// Has no Orientation and lays nothing out, unlike Silverlight's StackPanel.
    /// </summary>
    public class StackPanel : Panel
    {
    }

    /// <summary>
    /// Has no AddedItems or RemovedItems as Silverlight's has, so a handler must read SelectedItem
    /// instead.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// A plain property that nothing in this stub reads. Silverlight's is a dependency
        /// property, so there it can be bound or styled.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        internal IList<object> ShownItems
        {
            get { return (ItemsSource ?? new object[0]).Cast<object>().ToList(); }
        }

        internal virtual void OnItemsChanged()
        {
        }

        /// <summary>Moves the handler from the old source to the new one, where either notifies changes.</summary>
        internal static void Follow(DependencyPropertyChangedEventArgs e, NotifyCollectionChangedEventHandler handler)
        {
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= handler;
            }
            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += handler;
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            Follow(e, control.OnSourceCollectionChanged);
            control.OnItemsChanged();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsChanged();
        }
    }

    public class ComboBox : Selector
    {
    }

    public static class ToolTipService
    {
        /// <summary>
        /// Registered as an ordinary property and only stored; there is no GetToolTip and no
        /// tooltip is ever shown, unlike Silverlight's attached ToolTip.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register("ToolTip", typeof(object), typeof(ToolTipService), new PropertyMetadata(null));

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>
    /// A click raises Click and runs Command when it can execute; the button is enabled while
    /// its Command can execute.
    /// </summary>
    public class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), new PropertyMetadata(OnCommandChanged));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public event RoutedEventHandler Click;

        /// <summary>What a person's press does: nothing on a disabled button; a toggle button flips IsChecked first.</summary>
        public void PerformClick()
        {
            if (!IsEnabled)
            {
                return;
            }
            if (this is ToggleButton toggle)
            {
                toggle.IsChecked = toggle.IsChecked != true;
            }
            Click?.Invoke(this, new RoutedEventArgs());
            // The command always gets null. This ButtonBase has no CommandParameter, while
            // Silverlight passes CommandParameter to CanExecute and Execute.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonBase)d;
            if (e.OldValue is ICommand oldCommand)
            {
                oldCommand.CanExecuteChanged -= button.OnCanExecuteChanged;
            }
            if (e.NewValue is ICommand newCommand)
            {
                newCommand.CanExecuteChanged += button.OnCanExecuteChanged;
                button.IsEnabled = newCommand.CanExecute(null);
            }
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            IsEnabled = Command == null || Command.CanExecute(null);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }

    /// <summary>Setting SelectedItem raises SelectionChanged; a new list clears the selection.</summary>
    public class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectedItemChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnItemsChanged()
        {
            if (SelectedItem != null && !ShownItems.Contains(SelectedItem))
            {
                SelectedItem = null;
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            if (e.NewValue != null && !selector.ShownItems.Contains(e.NewValue))
            {
                selector.SelectedItem = e.OldValue;
                return;
            }
            selector.SelectionChanged?.Invoke(selector, new SelectionChangedEventArgs());
        }
    }
}
