/*
 * Wraps a view model in a touch input control that shows text, a watermark, a description and a
 * character count, with clear and edit buttons. Values the host sets on the dependency properties
 * are copied into the view model through the property-changed callbacks. Once the control is
 * activated, ReactiveUI bindings push view-model state back to the named elements and wire the two
 * commands. Text is bound both ways between the control and the view model. While the edit command
 * runs, the visibility of the nearest Window or UserControl above the control, found on Loaded,
 * follows the command's IsExecuting state.
 */
using Plugin.Sdk.V8.Wpf.Converters;
using Plugin.Sdk.V8.Wpf.Converters.Presenters;
using Plugin.Sdk.V8.Wpf.Enums;
using Plugin.Sdk.V8.Wpf.Services;
using Resto.Front.Api.UI;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin.Sdk.V8.Wpf.Controls;

public partial class TouchInputWithDescription : UserControl, IViewFor<TouchInputWithDescriptionViewModel>
{
    /// <summary>
    /// Holds the view model that the constructor creates; the IViewFor members read and write it
    /// through this property.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(TouchInputWithDescriptionViewModel), typeof(TouchInputWithDescription));

    /// <summary>
    /// Each property from here down has a callback that copies the new value into the view model,
    /// so the host can set the plain control properties instead of reaching into the view model.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(TouchInputWithDescription), new(OnTextChanged));

    public static readonly DependencyProperty WatermarkProperty =
        DependencyProperty.Register(nameof(Watermark), typeof(string), typeof(TouchInputWithDescription), new(OnWatermarkChanged));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(TouchInputWithDescription), new(OnDescriptionChanged));

    public static readonly DependencyProperty IsCleanableProperty =
        DependencyProperty.Register(nameof(IsCleanable), typeof(bool), typeof(TouchInputWithDescription), new(OnIsCleanableChanged));

    public static readonly DependencyProperty MaxSizeProperty =
        DependencyProperty.Register(nameof(MaxSize), typeof(int), typeof(TouchInputWithDescription), new(OnMaxSizeChanged));

    public static readonly DependencyProperty IsCountableProperty =
        DependencyProperty.Register(nameof(IsCountable), typeof(bool), typeof(TouchInputWithDescription), new(OnIsCountableChanged));

    public static readonly DependencyProperty ViewManagerProperty =
        DependencyProperty.Register(nameof(ViewManager), typeof(IViewManager), typeof(TouchInputWithDescription), new(OnViewManagerChanged));

    public static readonly DependencyProperty PresenterTypeProperty =
        DependencyProperty.Register(nameof(PresenterType), typeof(InputPresenterType), typeof(TouchInputWithDescription), new(OnPresenterTypeChanged));

    public TouchInputWithDescription()
    {
        InitializeComponent();
        // The view model gets a reference to this control. It is assigned after
        // InitializeComponent, so the callbacks' null checks drop any value that arrives before
        // this line.
        ViewModel = new TouchInputWithDescriptionViewModel(this);

        // The bindings are created on activation and disposed with the CompositeDisposable on
        // deactivation, so they exist only while the control is active.
        this.WhenActivated(SetupBindings);

        // If no Splat locator or no ResourceService is registered, the null-conditionals skip
        // theming and the control keeps its own resources.
        Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public TouchInputWithDescriptionViewModel ViewModel
    {
        get => (TouchInputWithDescriptionViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (TouchInputWithDescriptionViewModel)value!;
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Watermark
    {
        get => (string)GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public bool IsCleanable
    {
        get => (bool)GetValue(IsCleanableProperty);
        set => SetValue(IsCleanableProperty, value);
    }

    public int MaxSize
    {
        get => (int)GetValue(MaxSizeProperty);
        set => SetValue(MaxSizeProperty, value);
    }

    public bool IsCountable
    {
        get => (bool)GetValue(IsCountableProperty);
        set => SetValue(IsCountableProperty, value);
    }

    public IViewManager ViewManager
    {
        get => (IViewManager)GetValue(ViewManagerProperty);
        set => SetValue(ViewManagerProperty, value);
    }

    public InputPresenterType PresenterType
    {
        get => (InputPresenterType)GetValue(PresenterTypeProperty);
        set => SetValue(PresenterTypeProperty, value);
    }

    /// <summary>
    /// Set by Input_Loaded; TopParentVisibility reads and writes through it, so it must be set
    /// before the edit command changes its IsExecuting state.
    /// </summary>
    public FrameworkElement TopParent { get; set; }

    public Visibility TopParentVisibility
    {
        get => TopParent.Visibility;
        set => TopParent.Visibility = value;
    }

    /// <summary>
    /// Walks the visual tree upward, starting at the parent of the given element rather than the
    /// element itself, and returns the first Window or UserControl found, or null when the walk
    /// reaches the root without a match.
    /// </summary>
    public static FrameworkElement GetTopLevelParent(DependencyObject element)
    {
        for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent is not null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is Window or UserControl)
            {
                return parent as FrameworkElement;
            }
        }

        return null;
    }

    /// <summary>
    /// The equality check leaves the view model alone when the two-way Text binding has already
    /// copied the same value, so the view model's Text is assigned only for a real change.
    /// </summary>
    private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        TouchInputWithDescriptionViewModel viewModel = ((TouchInputWithDescription)sender)?.ViewModel;
        if (viewModel is not null && viewModel.Text != (string)e.NewValue)
        {
            viewModel.Text = (string)e.NewValue;
        }
    }

    private static void OnWatermarkChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        TouchInputWithDescriptionViewModel viewModel = ((TouchInputWithDescription)sender)?.ViewModel;
        if (viewModel is not null && viewModel.Watermark != (string)e.NewValue)
        {
            viewModel.Watermark = (string)e.NewValue;
        }
    }

    /// <summary>
    /// Unlike Text and Watermark, the remaining callbacks assign the value even when the view model
    /// already holds it.
    /// </summary>
    private static void OnDescriptionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((TouchInputWithDescription)sender)?.ViewModel is not null)
        {
            ((TouchInputWithDescription)sender).ViewModel.Description = (string)e.NewValue;
        }
    }

    private static void OnIsCleanableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((TouchInputWithDescription)sender)?.ViewModel is not null)
        {
            ((TouchInputWithDescription)sender).ViewModel.IsCleanable = (bool)e.NewValue;
        }
    }

    private static void OnMaxSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((TouchInputWithDescription)sender)?.ViewModel is not null)
        {
            ((TouchInputWithDescription)sender).ViewModel.MaxSize = (int)e.NewValue;
        }
    }

    private static void OnIsCountableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((TouchInputWithDescription)sender)?.ViewModel is not null)
        {
            ((TouchInputWithDescription)sender).ViewModel.IsCountable = (bool)e.NewValue;
        }
    }

    private static void OnViewManagerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((TouchInputWithDescription)sender)?.ViewModel is not null)
        {
            ((TouchInputWithDescription)sender).ViewModel.ViewManager = (IViewManager)e.NewValue;
        }
    }

    private static void OnPresenterTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((TouchInputWithDescription)sender)?.ViewModel is not null)
        {
            ((TouchInputWithDescription)sender).ViewModel.PresenterType = (InputPresenterType)e.NewValue;
        }
    }

    private void SetupBindings(CompositeDisposable disposable)
    {
        this.OneWayBind(ViewModel, x => x.Description, y => y.DescriptionTextBlock.Text)
            .DisposeWith(disposable);

        // The Text shown on ButtonElement goes through FormatText, so the shown form depends on
        // PresenterType at the moment Text changes; a later PresenterType change does not reformat
        // the current text.
        this.OneWayBind(ViewModel, x => x.Text, y => y.ButtonElement.ContentStringFormat, FormatText)
            .DisposeWith(disposable);

        // The watermark shows only while Text is null or empty; for example, "12" collapses it and
        // "" shows it again.
        this.OneWayBind(ViewModel, x => x.Text, y => y.WatermarkTextBlock.Visibility, x => !string.IsNullOrEmpty(x) ? Visibility.Collapsed : Visibility.Visible)
            .DisposeWith(disposable);

        // Text is the only two-way binding: typing in the view model updates the control's Text,
        // and the control's Text updates the view model through OnTextChanged.
        this.Bind(ViewModel, x => x.Text, y => y.Text)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, x => x.Watermark, y => y.WatermarkTextBlock.Text)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, x => x.CountText, y => y.SizeTextBlock.Text)
            .DisposeWith(disposable);

        // The count line is hidden when CountText is null or empty, so no empty row is shown.
        this.OneWayBind(ViewModel, x => x.CountText, y => y.SizeTextBlock.Visibility, x => string.IsNullOrEmpty(x) ? Visibility.Collapsed : Visibility.Visible)
            .DisposeWith(disposable);

        this.OneWayBind(ViewModel, x => x.IsCleanable, y => y.ClearButton.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, x => x.ClearTextCommand, y => y.ClearButton)
            .DisposeWith(disposable);

        this.BindCommand(ViewModel, x => x.EditCommand, y => y.ButtonElement)
            .DisposeWith(disposable);

        // IsExecuting is converted by TrueToHiddenConverter and written to TopParentVisibility,
        // which sets the Visibility of the ancestor that Input_Loaded stored.
        this.WhenAnyObservable(x => x.ViewModel.EditCommand.IsExecuting)
            .BindTo(this, x => x.TopParentVisibility, null, new TrueToHiddenConverter())
            .DisposeWith(disposable);
    }

    /// <summary>
    /// Picks a presenter for the current PresenterType and creates a new instance on each call. Any
    /// other type passes the text through, with null turned into an empty string: null gives "",
    /// and "abc" gives "abc".
    /// </summary>
    private string FormatText(string x)
    {
        return PresenterType switch
        {
            InputPresenterType.PinCode => new PinCodePresenter().Convert(x),
            InputPresenterType.PhoneNumber => new PhonePresenter().Convert(x),
            InputPresenterType.Date => new DatePresenter().Convert(x),
            InputPresenterType.Password => new PasswordPresenter().Convert(x),
            _ => !string.IsNullOrEmpty(x) ? x : string.Empty
        };
    }

    private void Input_Loaded(object sender, RoutedEventArgs e)
    {
        // The search starts above Parent, so the stored element is the first Window or UserControl
        // beyond the control's direct parent.
        TopParent = GetTopLevelParent(Parent);
    }
}
