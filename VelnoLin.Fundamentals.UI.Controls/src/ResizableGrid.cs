/*
 * Wraps Grid so the user fills Children and optional definitions in separate collections, and the
 * real grid cells are rebuilt from them with a splitter between each pair. Content goes in even
 * cells and splitters in odd, Auto-sized cells. These are columns for Horizontal orientation and
 * rows otherwise. Changes to the user collections, the orientation or loading all trigger
 * DoUpdateLayout, which does nothing until the grid is loaded. After loading, star sizes are
 * rewritten as star values in proportion to each cell's rendered size.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using VelnoLin.Fundamentals.UI.Controls.Common;
using VelnoLin.Fundamentals.UI.Controls.Extensions;

namespace VelnoLin.Fundamentals.UI.Controls
{
    [ContentProperty("Children")]
    public class ResizableGrid : Grid
    {
        /// <summary>
        /// Changing orientation rebuilds cells and splitters but leaves the existing children
        /// attached, only giving them new cell indexes.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ResizableGrid), new UIPropertyMetadata(Orientation.Horizontal, (sender, eventArgs) => ((ResizableGrid)sender).DoUpdateLayout(false)));
        public static readonly DependencyProperty ColumnMinWidthProperty = DependencyPropertyUtil.Register((ResizableGrid sender) => sender.ColumnMinWidth, double.NaN);
        /// <summary>
        /// NaN means no minimum; otherwise the value is applied only to content rows in vertical
        /// mode.
        /// </summary>
        public static readonly DependencyProperty RowMinHeightProperty = DependencyPropertyUtil.Register((ResizableGrid sender) => sender.RowMinHeight, double.NaN);
        /// <summary>
        /// Splitter thickness in pixels: its width in column mode and its height in row mode.
        /// </summary>
        private const double SplitterDimension = 3;
        private readonly List<int> _columnsToRestore = new List<int>();

        public ResizableGrid()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;

            Children.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs eventArgs)
            {
                // Before loading, DoUpdateLayout returns at once, so new children are attached
                // here to keep them in the logical and visual tree. ProcessLayout detaches them
                // again before passing them to the base Children.
                if (IsLoaded == false)
                {
                    // if grid is not loaded, we must add children by self
                    eventArgs.NewItems?.OfType<UIElement>().ForEach(uiElement =>
                    {
                        AddLogicalChild(uiElement);
                        AddVisualChild(uiElement);
                    });
                }

                DoUpdateLayout(true);
            };

            RowDefinitions.CollectionChanged += (sender, eventArgs) => DoUpdateLayout(false);
            ColumnDefinitions.CollectionChanged += (sender, eventArgs) => DoUpdateLayout(false);
            Loaded += (sender, eventArgs) => DoUpdateLayout(true);

            // Background priority lets this run after the first layout pass, when ActualWidth and
            // ActualHeight are known. Only star definitions are touched, so Auto splitter cells
            // keep their size. Definitions built from children are replaced by fresh one-star
            // cells on the next rebuild, while user-supplied definitions keep the converted
            // values.
            Loaded += (sender, args) => Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Convert start star dimensions to star values based on their actual size
                var autoColumns = base.ColumnDefinitions.Where(columnDef => columnDef.Width.IsStar).ToList();
                for (var i = 0; i < autoColumns.Count; i++)
                {
                    autoColumns[i].Width = new GridLength(autoColumns[i].ActualWidth, GridUnitType.Star);
                }

                var autoRows = base.RowDefinitions.Where(rowDef => rowDef.Height.IsStar).ToList();
                for (var i = 0; i < autoRows.Count; i++)
                {
                    autoRows[i].Height = new GridLength(autoRows[i].ActualHeight, GridUnitType.Star);
                }
            }));
        }

        /// <summary>
        /// These hide Grid's collections. Users write here, and the base collections are rebuilt
        /// from them, so the base ones also hold splitters and splitter cells.
        /// </summary>
        public new ObservableCollection<UIElement> Children { get; } = new ObservableCollection<UIElement>();

        public new ObservableCollection<RowDefinition> RowDefinitions { get; } = new ObservableCollection<RowDefinition>();

        public new ObservableCollection<ColumnDefinition> ColumnDefinitions { get; } = new ObservableCollection<ColumnDefinition>();

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Min width applied to each content column in horizontal mode.
        /// NaN leaves the columns unlimited.
        /// </summary>
        public double ColumnMinWidth
        {
            get => (double)GetValue(ColumnMinWidthProperty);
            set => SetValue(ColumnMinWidthProperty, value);
        }

        public double RowMinHeight
        {
            get => (double)GetValue(RowMinHeightProperty);
            set => SetValue(RowMinHeightProperty, value);
        }

        #region Layout Methods

        private void DoUpdateLayout(bool childrenChanged)
        {
            if (IsLoaded == false)
                return;

            // Definitions and splitters are always rebuilt from scratch. Content elements are
            // removed only when the children changed; otherwise they stay and just get new cell
            // indexes.
            base.ColumnDefinitions.Clear();
            base.RowDefinitions.Clear();

            var splitters = base.Children.OfType<GridSplitter>().ToList();
            foreach (GridSplitter child in splitters)
                base.Children.Remove(child);

            if (childrenChanged)
                base.Children.Clear();

            if (Orientation == Orientation.Horizontal)
            {
                ProcessLayout(ColumnDefinitions, columnDefinition =>
                {
                    // When this runs, an even base count means the definition being added lands on
                    // an even index, which is a content column, so splitter columns never get the
                    // minimum.
                    if (!double.IsNaN(ColumnMinWidth) && base.ColumnDefinitions.Count % 2 == 0)
                    {
                        columnDefinition.MinWidth = ColumnMinWidth;
                    }

                    base.ColumnDefinitions.Add(columnDefinition);
                },
                gridLength => new ColumnDefinition { Width = gridLength }, SetColumn, base.ColumnDefinitions, CreateSplitter, childrenChanged);
            }
            else
            {
                ProcessLayout(RowDefinitions, rowDefinition =>
                {
                    if (!double.IsNaN(RowMinHeight) && base.RowDefinitions.Count % 2 == 0)
                    {
                        rowDefinition.MinHeight = RowMinHeight;
                    }

                    base.RowDefinitions.Add(rowDefinition);
                },
                gridLength => new RowDefinition { Height = gridLength }, SetRow, base.RowDefinitions, () => new GridSplitter { Height = SplitterDimension, ResizeDirection = GridResizeDirection.Rows, HorizontalAlignment = HorizontalAlignment.Stretch, Focusable = false, ResizeBehavior = GridResizeBehavior.PreviousAndNext }, childrenChanged);
            }
        }

        private GridSplitter CreateSplitter()
        {
            // PreviousAndNext makes the splitter resize the content columns on either side;
            // Focusable false stops it from taking keyboard focus.
            var gridSplitter = new GridSplitter { Width = SplitterDimension, ResizeDirection = GridResizeDirection.Columns, VerticalAlignment = VerticalAlignment.Stretch, Focusable = false, ResizeBehavior = GridResizeBehavior.PreviousAndNext };

            return gridSplitter;
        }

        /// <summary>
        /// Builds the base definitions as content, splitter, content and so on, from the user's
        /// definitions if there are any, else one star cell per child. Example with three children
        /// and no definitions: star, Auto, star, Auto, star; children go to 0, 2 and 4, and
        /// splitters to 1 and 3.
        /// </summary>
        private void ProcessLayout<T>(ICollection<T> sourceCellDefinitions, Action<T> addCellDefinitionToBase, Func<GridLength, T> createEmptyCellDefinition, Action<UIElement, int> setCellIndex, IEnumerable<T> baseCellDefinitions, Func<GridSplitter> createSplitter, bool childrenChanged)
        {
            if (sourceCellDefinitions.Any())
            {
                sourceCellDefinitions.ForEach((sourceCellDefinition, index) =>
                {
                    addCellDefinitionToBase(sourceCellDefinition);
                    if (index + 1 < sourceCellDefinitions.Count)
                    {
                        addCellDefinitionToBase(createEmptyCellDefinition(GridLength.Auto));//Splitter
                    }
                });
            }
            else // create definition collection from user's children list
            {
                Children.ForEach((uiElement, index) =>
                {
                    addCellDefinitionToBase(createEmptyCellDefinition(new GridLength(1, GridUnitType.Star)));
                    if (index + 1 < Children.Count)
                    {
                        addCellDefinitionToBase(createEmptyCellDefinition(GridLength.Auto));//Splitter
                    }
                });
            }

            Children.ForEach((uiElement, index) =>
            {
                // Doubling the index skips the splitter cells.
                setCellIndex(uiElement, index * 2);
                if (childrenChanged)
                {
                    RemoveLogicalChild(uiElement);
                    RemoveVisualChild(uiElement);
                    base.Children.Add(uiElement);
                }
            });

            // Puts one splitter in every odd base cell, so there is always one splitter fewer than
            // content cells.
            baseCellDefinitions.ForEach((baseCellDefinition, index) =>
            {
                if (index % 2 == 0)
                    return;

                var gridSplitter = createSplitter();
                setCellIndex(gridSplitter, index);
                base.Children.Add(gridSplitter);
            });
        }

        #endregion
    }
}
