/*
 * Shows teeth as a multi-select ListBox whose items are either the permanent or the mixed set of
 * anatomic regions, and keeps the ListBox selection and the SelectedRegions collection in step in
 * both directions. OnSelectionChanged copies the user's selection into SelectedRegions.
 * SelectedAnatomicRegionsCollectionChanged runs when that collection changes and after every item
 * swap, and rebuilds SelectedItems from it by LogicalName. The shared _isSynchronizingSelection
 * flag stops each direction from re-triggering the other. IsMixedDention chooses the items source,
 * and with AutoSelectDentitionEnabled it is derived from whether every selected region is a
 * mixed-dentition tooth.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VelnoLin.Fundamentals.UI.Controls.Odontogram.Model;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    [TemplatePart(Name = TEMPLATE_PART_NAMING_PART_RESET_BUTTON, Type = typeof(ButtonBase))]
    public class Odontogram : ListBox
    {
        #region attributes

        /// <summary>
        /// Backing- field for the <see cref="IsMixedDention" />  property.
        /// </summary>
        public static readonly DependencyProperty IsMixedDentionProperty =
            DependencyProperty.Register("IsMixedDention", typeof (bool),
                typeof (Odontogram), new PropertyMetadata(false, (dobject, eventArgs) =>
                    {
                        var odontogram = (Odontogram) dobject;
                        // Switching dentition replaces ItemsSource and then re-selects the new
                        // items whose LogicalName appears in SelectedRegions.
                        odontogram.UpdateAnatomicRegionsData(true);
                    }));

        /// <summary>
        /// Backing- field for the <see cref="IsColorDifferenceActive" />  property.
        /// </summary>
        public static readonly DependencyProperty IsColorDifferenceActiveProperty =
            DependencyProperty.Register("IsColorDifferenceActive",
                typeof(bool),
                typeof(Odontogram),
                new PropertyMetadata(true));

        /// <summary>
        /// Backing- field for the <see cref="AutoSelectDentitionEnabled" />  property.
        /// </summary>
        public static readonly DependencyProperty AutoSelectDentitionEnabledProperty =
            DependencyProperty.Register("AutoSelectDentitionEnabled", typeof (bool),
                typeof (Odontogram), new PropertyMetadata(false, (dobject, eventArgs) =>
                    {
                        var odontogram = (Odontogram) dobject;
                        // Switching the feature on re-derives IsMixedDention from the current
                        // selection at once; switching it off only re-syncs the selection.
                        odontogram.PerformAutoSelectDentitionEnabled();
                    }));

        /// <summary>
        /// Backing- field for the <see cref="SelectedRegions" />  property.
        /// </summary>
        public static readonly DependencyProperty SelectedRegionsProperty =
            DependencyProperty.Register("SelectedRegions",
                typeof(ObservableCollection<OdontogramAnatomicRegion>),
                typeof(Odontogram), new PropertyMetadata(null, OnSelectedRegionsChanged));


        /// <summary>
        /// Backing-field for the <see cref="IsDentalChartFDI" />  property.
        /// </summary>
        public static readonly DependencyProperty IsDentalChartFDIProperty =
            DependencyProperty.Register("IsDentalChartFDI", typeof (bool), typeof (Odontogram), new PropertyMetadata(false));

        /// <summary>
        /// Backing-field for the <see cref="MixedDentionRegions" />  property.
        /// </summary>
        public static readonly DependencyProperty MixedDentionRegionsProperty =
            DependencyProperty.Register("MixedDentionRegions", typeof(IEnumerable<OdontogramAnatomicRegion>),
                typeof(Odontogram), new PropertyMetadata(null, HandleDentionRegionsChanged));

        /// <summary>
        /// Backing-field for the <see cref="PermanentDentionRegion" />  property.
        /// </summary>
        public static readonly DependencyProperty PermanentDentionRegionProperty =
            DependencyProperty.Register("PermanentDentionRegion", typeof(IEnumerable<OdontogramAnatomicRegion>), typeof(Odontogram),
                new PropertyMetadata(null, HandleDentionRegionsChanged));

        /// <summary>
        /// A selection counts as mixed dentition only when it is non-empty and every selected
        /// region's LogicalName is in this list.
        /// </summary>
        private static readonly List<OdontogramAnatomicRegionName> _mixedDentitionAnatomicRegionNames = new List<OdontogramAnatomicRegionName>
        {
            OdontogramAnatomicRegionName.Tooth51, OdontogramAnatomicRegionName.Tooth52,
            OdontogramAnatomicRegionName.Tooth53, OdontogramAnatomicRegionName.Tooth54,
            OdontogramAnatomicRegionName.Tooth55,
            OdontogramAnatomicRegionName.Tooth61, OdontogramAnatomicRegionName.Tooth62,
            OdontogramAnatomicRegionName.Tooth63, OdontogramAnatomicRegionName.Tooth64,
            OdontogramAnatomicRegionName.Tooth65,
            OdontogramAnatomicRegionName.Tooth71, OdontogramAnatomicRegionName.Tooth72,
            OdontogramAnatomicRegionName.Tooth73, OdontogramAnatomicRegionName.Tooth74,
            OdontogramAnatomicRegionName.Tooth75,
            OdontogramAnatomicRegionName.Tooth81, OdontogramAnatomicRegionName.Tooth82,
            OdontogramAnatomicRegionName.Tooth83, OdontogramAnatomicRegionName.Tooth84,
            OdontogramAnatomicRegionName.Tooth85
        };

        private const string TEMPLATE_PART_NAMING_PART_RESET_BUTTON = "PART_ResetButton";
        private const string PROPERTY_CATEGORY_EVVOVIK_PROPERTIES = "Evvovik.Properties";

        private ButtonBase _resetButton;
        /// <summary>
        /// Set while one synchronisation direction writes to the other side, so the change events
        /// it causes are ignored instead of echoing back.
        /// </summary>
        private bool _isSynchronizingSelection;

        #endregion

        #region Constructor(s)

        static Odontogram()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Odontogram), new FrameworkPropertyMetadata(typeof(Odontogram)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Odontogram" /> class.
        /// </summary>
        public Odontogram()
        {
            // Set first because both synchronisation methods return early unless SelectionMode is
            // Multiple.
            SelectionMode = SelectionMode.Multiple;
            // Each instance gets its own observed collection unless one is bound or assigned.
            SetCurrentValue(SelectedRegionsProperty, new ObservableCollection<OdontogramAnatomicRegion>());
            // IsMixedDention still has its false default here, so ItemsSource becomes
            // PermanentDentionRegion, which still holds its null default at this point; the list
            // fills once a region set is assigned and its callback runs this again.
            UpdateAnatomicRegionsData(true);
        }

        #endregion

        #region Propertie(s)

        /// <summary>
        /// Odontogram anatomic region of a permanent dention <see cref="IEnumerable{OdontogramAnatomicRegion}"/>.
        /// </summary>
        public IEnumerable<OdontogramAnatomicRegion> PermanentDentionRegion
        {
            get => (IEnumerable<OdontogramAnatomicRegion>) GetValue(PermanentDentionRegionProperty);
            set => SetValue(PermanentDentionRegionProperty, value);
        }

        /// <summary>
        /// Odontogram anatomic region of a mixed dention <see cref="IEnumerable{OdontogramAnatomicRegion}"/>.
        /// </summary>
        public IEnumerable<OdontogramAnatomicRegion> MixedDentionRegions
        {
            get => (IEnumerable<OdontogramAnatomicRegion>)GetValue(MixedDentionRegionsProperty);
            set => SetValue(MixedDentionRegionsProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether controls behaves in FDI - dental chart.
        /// </summary>
        public bool IsDentalChartFDI
        {
            get => (bool) GetValue(IsDentalChartFDIProperty);
            set => SetValue(IsDentalChartFDIProperty, value);
        }

        [Category(PROPERTY_CATEGORY_EVVOVIK_PROPERTIES)]
        public bool IsMixedDention
        {
            get => (bool) GetValue(IsMixedDentionProperty);
            set => SetValue(IsMixedDentionProperty, value);
        }

        [Category(PROPERTY_CATEGORY_EVVOVIK_PROPERTIES)]
        public bool IsColorDifferenceActive
        {
            get => (bool)GetValue(IsColorDifferenceActiveProperty);
            set => SetValue(IsColorDifferenceActiveProperty, value);
        }

        [Category(PROPERTY_CATEGORY_EVVOVIK_PROPERTIES)]
        public bool AutoSelectDentitionEnabled
        {
            get => (bool) GetValue(AutoSelectDentitionEnabledProperty);
            set => SetValue(AutoSelectDentitionEnabledProperty, value);
        }

        [Category(PROPERTY_CATEGORY_EVVOVIK_PROPERTIES)]
        public ObservableCollection<OdontogramAnatomicRegion> SelectedRegions
        {
            get => (ObservableCollection<OdontogramAnatomicRegion>)GetValue(SelectedRegionsProperty);
            set => SetValue(SelectedRegionsProperty, value);
        }
        #endregion

        #region Method(s)

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_resetButton != null)
            {
                // Detaching from the previous template's button keeps a re-applied template from
                // leaving a second Click handler behind.
                _resetButton.Click -= HandleResetButtonClicked;
            }

            // Without a PART_ResetButton the handler is attached to a new Button that is not part
            // of the visual tree, so reset is then only reachable through ClearSelection.
            _resetButton = GetTemplateChild(TEMPLATE_PART_NAMING_PART_RESET_BUTTON) as ButtonBase ??
                           new Button();

            _resetButton.Click += HandleResetButtonClicked;
        }

        /// <summary>
        /// Clears a selection in the control.
        /// </summary>
        public void ClearSelection()
        {
            // Clearing SelectedItems first raises SelectionChanged, which removes the matching
            // regions. The next Clear then drops regions that have no item in the current
            // dentition, and its CollectionChanged event rebuilds an empty SelectedItems.
            SelectedItems.Clear();
            SelectedRegions?.Clear();
        }

        /// <summary>
        /// Handles a changes in  selection.
        /// </summary>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Ignores selection changes made by the synchronisation code itself and any change
            // made while no SelectedRegions collection is set.
            if (SelectionMode != SelectionMode.Multiple || _isSynchronizingSelection || SelectedRegions == null)
            {
                return;
            }

            _isSynchronizingSelection = true;
            // Each item must be an OdontogramAnatomicRegion, since foreach casts it. Items and
            // regions are matched by LogicalName, not by reference, so SelectedRegions may hold
            // other instances than Items.
            foreach (OdontogramAnatomicRegion anatomicRegion in Items)
            {
                var selectedRegion = SelectedRegions.FirstOrDefault(selectedRegion => selectedRegion.LogicalName == anatomicRegion.LogicalName);
                if (SelectedItems.Contains(anatomicRegion) && selectedRegion == null)
                {
                    // The item instance itself is added. Each Add raises CollectionChanged, which
                    // is skipped while the flag is set.
                    SelectedRegions.Add(anatomicRegion);
                }
                else if (!SelectedItems.Contains(anatomicRegion) && selectedRegion != null)
                {
                    // Removes the stored region with the same name. Regions whose name has no item
                    // in Items are never touched here, so they survive a dentition switch.
                    SelectedRegions.Remove(selectedRegion);
                }
            }

            _isSynchronizingSelection = false;
        }

        private static void HandleDentionRegionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Odontogram odontogram)) { return; }

            odontogram.UpdateAnatomicRegionsData(true);
        }

        /// <summary>
        /// Called when <see cref="SelectedRegions"/> changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnSelectedRegionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Odontogram odontogram)) { return; }

            // The old and new values are both read with "as", so a null value on either side
            // simply skips its subscription step.
            var oldValue = e.OldValue as ObservableCollection<OdontogramAnatomicRegion>;
            var newValue = e.NewValue as ObservableCollection<OdontogramAnatomicRegion>;

            if (oldValue != null)
            {
                // The weak event manager subscribes without the collection holding a strong
                // reference to the control. The control then follows Add, Remove and Clear on
                // whichever collection is current.
                CollectionChangedEventManager.RemoveHandler(oldValue, odontogram.SelectedAnatomicRegionsCollectionChanged);
            }
            if (newValue != null)
            {
                CollectionChangedEventManager.AddHandler(newValue, odontogram.SelectedAnatomicRegionsCollectionChanged);
            }

            // A newly assigned collection may change the dentition and always has to be mapped
            // onto the current items.
            odontogram.PerformAutoSelectDentitionEnabled();
        }

        private void HandleResetButtonClicked(object sender, RoutedEventArgs e)
        {
            ClearSelection();
        }

        private void PerformAutoSelectDentitionEnabled()
        {
            if (AutoSelectDentitionEnabled)
            {
                var previousIsMixedDention = IsMixedDention;

                // If the selection holds only Tooth51 and Tooth62, the result is true. If it is
                // empty or null, or any region's name is outside the mixed list, the result is
                // false and the permanent set is shown.
                IsMixedDention = SelectedRegions != null && SelectedRegions.Any() && SelectedRegions.All(anatomicRegion =>
                                     _mixedDentitionAnatomicRegionNames.Contains(anatomicRegion.LogicalName));

                // When the value changed, the IsMixedDention callback has already swapped the
                // items and re-synced, so a second sync is only needed when it stayed the same.
                if (previousIsMixedDention == IsMixedDention)
                {
                    UpdateAnatomicRegionsData(false);
                }
            }
            else
            {
                UpdateAnatomicRegionsData(false);
            }

            
        }

        private void UpdateAnatomicRegionsData(bool updateItemsSource)
        {
            if (updateItemsSource)
            {
                _isSynchronizingSelection = true;
                // While the items are replaced, any SelectionChanged raised for the outgoing items
                // is ignored by OnSelectionChanged, so SelectedRegions keeps its entries.
                ItemsSource = IsMixedDention ? MixedDentionRegions : PermanentDentionRegion;
                _isSynchronizingSelection = false;
            }
            // Null arguments are accepted because the handler reads neither sender nor event data;
            // it always rebuilds from the full SelectedRegions collection.
            SelectedAnatomicRegionsCollectionChanged(null, null);
        }

        private void SelectedAnatomicRegionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no collection, or outside Multiple mode, the ListBox selection is left as it
            // is.
            if (!(SelectionMode == SelectionMode.Multiple && SelectedRegions != null) || _isSynchronizingSelection)
            {
                return;
            }

            _isSynchronizingSelection = true;
            // The rebuild starts from an empty selection, so items whose regions were removed from
            // SelectedRegions become unselected.
            SelectedItems.Clear();
            // Selects each item whose LogicalName occurs in SelectedRegions. If SelectedRegions
            // holds a separate object named Tooth51 and Items contains an item with that name,
            // that item is selected.
            foreach (var currentRegion in Items.Cast<OdontogramAnatomicRegion>()
                .Select(anatomicRegion => new
                {
                    anatomicRegion,
                    currentRegion =
                        SelectedRegions.FirstOrDefault(selectedRegion =>
                            selectedRegion.LogicalName == anatomicRegion.LogicalName)
                })
                .Where(b => b.currentRegion != null).Select(b => b.anatomicRegion))
            {
                SelectedItems.Add(currentRegion);
            }
            _isSynchronizingSelection = false;
        }

        #endregion
    }
}
