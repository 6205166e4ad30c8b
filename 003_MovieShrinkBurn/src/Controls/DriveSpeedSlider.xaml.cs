using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using MovieShrinkBurn.Classes;

namespace MovieShrinkBurn.Controls
{
    /// <summary>
    /// Interaction logic for SpeedSlider.xaml
    /// </summary>
    public partial class DriveSpeedSlider : UserControl
    {
        public DriveSpeedSlider()
        {
            InitializeComponent();

            // Reset.
            this.slider.Maximum = 0;
            // With Maximum 0 and no Speeds, this only clears the canvas; labels appear once Speeds
            // is set.
            this.UpdateTickLabels();
        }

        #region Sizing

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Deferred to run after the current layout pass. Each size change queues its own full
            // rebuild.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateTickLabels();
            }));
        }

        #endregion

        #region Updating Labels

        /// <summary>
        /// Identifies the <see cref="TickLabelTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TickLabelTemplateProperty = DependencyProperty.Register(
            "TickLabelTemplate", typeof(DataTemplate), typeof(DriveSpeedSlider),
            new PropertyMetadata(DefaultTickLabelTemplate, new PropertyChangedCallback(OnTickLabelTemplateChanged)));

        /// <summary>
        /// Gets or sets the DataTemplate for a tick label.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the DataTemplate for a tick label.")]
        public DataTemplate TickLabelTemplate
        {
            get { return (DataTemplate)GetValue(TickLabelTemplateProperty); }
            set { SetValue(TickLabelTemplateProperty, value); }
        }

        /// <summary>
        /// Applies a new TickLabelTemplate to all labels.
        /// </summary>
        public static void OnTickLabelTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSpeedSlider slider = (DriveSpeedSlider)d;

            // Reset.
            slider.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider> (
                delegate(DriveSpeedSlider _ctrl)
                {
                    // All labels are rebuilt, since existing presenters keep the template they
                    // were created with.
                    _ctrl.UpdateTickLabels();
                }
            ), slider);
        }

        /// <summary>
        /// Gets a default DataTemplate for a tick label.
        /// </summary>
        public static DataTemplate DefaultTickLabelTemplate
        {
            get
            {
                // Each get builds a new template; the registered default value is built only once,
                // at registration.
                DataTemplate template = new DataTemplate();

                var stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
                stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
                    
                var blockFactory = new FrameworkElementFactory(typeof(TextBlock));
                blockFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
                blockFactory.SetValue(MarginProperty, new Thickness(1, 0, 1, 0));
                // A Binding without a path binds to the content itself, i.e. the display string
                // passed to CreateTick.
                blockFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());

                stackPanelFactory.AppendChild(blockFactory);

                // Add to template.
                template.VisualTree = stackPanelFactory;

                return template;
            }
        }
        #endregion

        #region Content

        /// <summary>
        /// Identifies the <see cref="Speeds"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SpeedsProperty = DependencyProperty.Register(
            "Speeds", typeof(ObservableCollection<double>), typeof(DriveSpeedSlider),
            new PropertyMetadata(null, new PropertyChangedCallback(OnSpeedsChanged)));

        /// <summary>
        /// Gets or sets the list of available drive speeds.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the list of available drive speeds.")]
        public ObservableCollection<double> Speeds
        {
            get { return (ObservableCollection<double>)GetValue(SpeedsProperty); }
            set { SetValue(SpeedsProperty, value); }
        }


        /// <summary>
        /// Applies a new content (Speeds) to the slider.
        /// </summary>
        public static void OnSpeedsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSpeedSlider slider = (DriveSpeedSlider)d;

            // Only the collections are subscribed; every new value, null included, rebuilds the
            // labels.
            ObservableCollection<double> oldContent = e.OldValue as ObservableCollection<double>;
            if (oldContent != null)
            {
                // Unsubscribing keeps a replaced collection from rebuilding this control and from
                // holding a reference to it.
                oldContent.CollectionChanged -= slider.SpeedsCollection_CollectionChanged;
            }

            ObservableCollection<double> newContent = e.NewValue as ObservableCollection<double>;
            if (newContent != null)
            {
                newContent.CollectionChanged += slider.SpeedsCollection_CollectionChanged;
            }

            // Reset slider contents.
            slider.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>(
                delegate(DriveSpeedSlider _ctrl)
                {
                    _ctrl.UpdateTickLabels();
                }
            ), slider);
        }

        /// <summary>
        /// Eventing.
        /// </summary>
        private void SpeedsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset slider contents.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                // Any change, including Reset, rebuilds every label.
                UpdateTickLabels();
            }));
        }
        #endregion

        #region Selection Handling

        /// <summary>
        /// Identifies the <see cref="SelectedIndex"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(DriveSpeedSlider),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedIndexChanged)));

        /// <summary>
        /// Gets or sets the index of the selected DriveSpeed.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the index of the selected DriveSpeed.")]
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Applies a new selected index.
        /// </summary>
        public static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DriveSpeedSlider slider = (DriveSpeedSlider)d;

            // Only the opacity of the two affected labels changes; no rebuild happens.
            int oldValue = (int)e.OldValue;
            int newValue = (int)e.NewValue;

            // Update ticks.
            slider.UpdateSelectedTick(oldValue, newValue);
        }

        #endregion


        #region Style

        /// <summary>
        /// Identifies the <see cref="SliderStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SliderStyleProperty = DependencyProperty.Register(
            "SliderStyle", typeof(Style), typeof(DriveSpeedSlider),
            new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the style of the slider inside the DriveSpeedSlider.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the style of the slider inside the DriveSpeedSlider.")]
        public Style SliderStyle
        {
            get { return (Style)GetValue(SliderStyleProperty); }
            set { SetValue(SliderStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TickLabelCanvasStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TickLabelCanvasStyleProperty = DependencyProperty.Register(
            "TickLabelCanvasStyle", typeof(Style), typeof(DriveSpeedSlider),
            new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the style of the canvas with the tick labels.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the style of the canvas with the tick labels.")]
        public Style TickLabelCanvasStyle
        {
            get { return (Style)GetValue(TickLabelCanvasStyleProperty); }
            set { SetValue(TickLabelCanvasStyleProperty, value); }
        }

        #endregion


        #region Helper

        /// <summary>
        /// Updates position, visibility and content of the tick labels.
        /// </summary>
        private void UpdateTickLabels()
        {
            // Set maximum.
            if (this.Speeds == null || this.Speeds.Count < 1)
            {
                // With null or empty Speeds the slider is pinned at 0.
                this.slider.Maximum = 0;
            }
            else
            {
                // Slider positions are indices into Speeds, e.g. 5 speeds → Maximum 4, positions
                // 0..4.
                this.slider.Maximum = this.Speeds.Count - 1;
            }

            // Clear previous tick labels.
            this.bottomTicksCanvas.Children.Clear();

            int max = (int)this.slider.Maximum;

            // A single speed also gives max 0, so no label is drawn. With width 400 and max 4,
            // partWidth is 100 and ticks sit at 0, 100, …, 400.
            if (max > 0)
            {
                // Calculate size of a single visual part.
                double partWidth = this.ActualWidth / max;

                // Integer division happens before the conversion: max 5 gives halfMax 2, not 2.5.
                double halfMax = max / 2;
                for (int i = 0; i <= max; i++)
                {
                    double currentSpeed = this.Speeds[i];
                    double currentLeft = i * partWidth;

                    // Create tick.
                    Classes.ValueConverter.DriveSpeedToDisplayConverter converter = new Classes.ValueConverter.DriveSpeedToDisplayConverter();
                    // The cast requires the converter to return a string when given only a value.
                    ContentPresenter tick = this.CreateTick((string)converter.Convert(currentSpeed, null, null, null));
                    // Initial opacities follow the same rule as UpdateSelectedTick: 1.0 for the
                    // selected index, 0.5 otherwise.
                    tick.SetValue(OpacityProperty, SelectedIndex == i ? 1.0 : 0.5);
                    tick.SetValue(Canvas.TopProperty, 0.0);

                    // Align content propertly.
                    tick.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    // Arranging here, before the canvas lays the label out, gives ActualWidth a
                    // value; the positioning below reads it.
                    tick.Arrange(new Rect(0, 0, tick.DesiredSize.Width, tick.DesiredSize.Height));

                    double left;
                    if (i == 0)
                    {
                        // The first label starts at the left edge instead of being centred, so it
                        // is not clipped.
                        tick.SetValue(Canvas.LeftProperty, 0.0);
                    }
                    else if (currentLeft + tick.ActualWidth <= this.ActualWidth)
                    {
                        // Centred on its tick position.
                        left = currentLeft - (tick.ActualWidth / 2.0);
                        // Adjust so the drag thumb matches the tick mark being clicked.
                        if (i < halfMax)
                        {
                            // Shifts one unit per step toward the middle: with max 4 (halfMax 2),
                            // i=1 moves +1 and i=3 moves −1.
                            left += halfMax - i;
                        }
                        else if (i > halfMax)
                        {
                            left -= i - halfMax;
                        }
                        tick.SetValue(Canvas.LeftProperty, left);
                    }
                    else
                    {
                        // Labels that would overflow the right edge are right-aligned. The last
                        // tick has currentLeft equal to ActualWidth, so it always lands here.
                        tick.SetValue(Canvas.LeftProperty, (this.ActualWidth - tick.ActualWidth));
                    }

                    // Children are added in Speeds order, so child index equals speed index;
                    // UpdateSelectedTick relies on this.
                    this.bottomTicksCanvas.Children.Add(tick);
                }
            }
        }

        /// <summary>
        /// Updates the style of the label at the given old and new index.
        /// </summary>
        private void UpdateSelectedTick(int oldIndex, int newIndex)
        {
            // Before any labels exist this does nothing; the next rebuild applies the selection
            // through the opacity set in UpdateTickLabels.
            if (this.bottomTicksCanvas == null || this.bottomTicksCanvas.Children.Count <= 0)
                return;

            int count = this.bottomTicksCanvas.Children.Count;

            // Bounds checks cover the default of -1 and indices left stale when Speeds shrank
            // before the deferred rebuild ran.
            if (oldIndex >= 0 && oldIndex < count)
            {
                // Revert.
                this.bottomTicksCanvas.Children[oldIndex].Opacity = 0.5;
            }
            if (newIndex >= 0 && newIndex < count)
            {
                this.bottomTicksCanvas.Children[newIndex].Opacity = 1.0;
            }
        }

        /// <summary>
        /// Creates a single tick with the given text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private ContentPresenter CreateTick(string text)
        {
            DataTemplate template = this.TickLabelTemplate;
            if (template == null)
            {
                // A null TickLabelTemplate falls back to the default, so labels are still drawn.
                template = DefaultTickLabelTemplate;
            }

            return new ContentPresenter() 
            {
                Content = text,
                ContentTemplate = template
            };
        }
        #endregion
    }
}
