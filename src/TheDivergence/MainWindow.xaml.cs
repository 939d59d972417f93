/*
 * Shows a window that compares files with the same relative name across several folders, shows a
 * line diff for any pair and copies one side over the other. A FileScanner holds the folder list
 * and glob patterns, and Compare_Click runs a scan on a worker thread that yields FileGroup
 * results. UpdateResultsDisplay builds the result list from _results, and picking a row goes
 * through ResultsList_SelectionChanged and ShowComparison to DisplayDiff. The _current* fields
 * remember the pair on screen so that reload, Meld, copy and diff navigation act on it. UI
 * elements are built in code, and each list rebuild clears and refills its items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using TheDivergence.Models;
using TheDivergence.Services;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace TheDivergence
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// The scanner that owns the folder list and patterns; its folder order is the order used
        /// for labels and for the per-group path lists.
        /// </summary>
        private readonly FileScanner _scanner = new();
        /// <summary>
        /// Last scan result; it is replaced whole by Compare_Click and cleared whenever a folder is
        /// removed.
        /// </summary>
        private List<FileGroup> _results = new();
        /// <summary>
        /// Short labels parallel to _scanner.Folders (index i labels folder i), recomputed on every
        /// folder display refresh and passed to the PathLabels helpers.
        /// </summary>
        private List<string> _folderLabels = new();
        /// <summary>
        /// Paths of the pair on screen, used by reload, Meld and the copy buttons; empty or null
        /// means no pair is shown and those actions return early.
        /// </summary>
        private string? _currentLeft = string.Empty;
        private string? _currentRight = string.Empty;
        private string _currentFilename = string.Empty;
        private DiffResult? _currentDiff;
        private int _currentDiffIndex = -1;
        /// <summary>
        /// Snapshot of the selected group's paths and filename, kept so PairCombo_SelectionChanged
        /// can map a combo index back to a path pair.
        /// </summary>
        private List<string> _pairPaths = new();
        private string _pairFilename = string.Empty;
        /// <summary>
        /// Set while PairCombo is being refilled so its SelectionChanged handler ignores the
        /// programmatic changes.
        /// </summary>
        private bool _updatingPairCombo;
        /// <summary>
        /// Created lazily by ShowNotification and reused for every later message; stopped and
        /// dropped when the window closes.
        /// </summary>
        private DispatcherTimer? _notificationTimer;

        // Colors for diff display
        private static readonly SolidColorBrush AddedBg = new(Windows.UI.Color.FromArgb(40, 50, 205, 50));
        /// <summary>
        /// Background brushes use alpha 40 out of 255 so changed rows are tinted while the text
        /// stays readable; the foreground brushes are fully opaque.
        /// </summary>
        private static readonly SolidColorBrush RemovedBg = new(Windows.UI.Color.FromArgb(40, 220, 50, 50));
        private static readonly SolidColorBrush AddedFg = new(Windows.UI.Color.FromArgb(255, 100, 220, 100));
        private static readonly SolidColorBrush RemovedFg = new(Windows.UI.Color.FromArgb(255, 255, 100, 100));
        private static readonly SolidColorBrush UnchangedFg = new(Windows.UI.Color.FromArgb(255, 210, 210, 210));
        private static readonly SolidColorBrush DiffIndicator = new(Windows.UI.Color.FromArgb(255, 224, 28, 36));
        private static readonly SolidColorBrush BarGreen = new(Windows.UI.Color.FromArgb(255, 46, 160, 67));
        private static readonly SolidColorBrush BarRed = new(Windows.UI.Color.FromArgb(255, 218, 54, 51));
        private static readonly SolidColorBrush LineNumFg = new(Windows.UI.Color.FromArgb(255, 120, 120, 130));
        private static readonly FontFamily MonoFont = new("Consolas");

        /// <summary>
        /// Either argument may be null; with two or more folders given, the window compares them on
        /// its own once shown.
        /// </summary>
        public MainWindow(List<string>? initialFolders = null, string? patternsFile = null)
        {
            InitializeComponent();

            // Set title
            Title = "TheDivergence";
            ExtendsContentIntoTitleBar = true;
            SetTitleBar(AppTitleBar);

            // Resize window
            AppWindow.Resize(new Windows.Graphics.SizeInt32(1200, 800));

            // Set icon
            AppWindow.SetIcon("Assets/TheDivergence.ico");

            // Clean up notification timer on window close
            Closed += (_, _) =>
            {
                if (_notificationTimer != null)
                {
                    _notificationTimer.Stop();
                    _notificationTimer = null;
                }
            };

            // Saved patterns load first, and a patterns file given on the command line is applied
            // after them.
            _scanner.LoadSavedPatterns();
            if (!string.IsNullOrEmpty(patternsFile))
                _scanner.LoadPatterns(patternsFile);

            // If initial folders were provided, add them and auto-scan
            if (initialFolders is { Count: > 0 })
            {
                // The first comparison is hooked to the content's Loaded event, so it runs after
                // the window's content is in the visual tree rather than inside the constructor.
                foreach (var f in initialFolders)
                    _scanner.AddFolder(f);
                UpdateFoldersDisplay();
                ((FrameworkElement)Content).Loaded += (_, _) => Compare_Click(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The WinRT folder picker needs the owning window's handle before it can be shown from a
        /// desktop app, hence the InitializeWithWindow call; cancelling returns null and nothing
        /// changes.
        /// </summary>
        private async void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            var picker = new FolderPicker
            {
                FileTypeFilter = { "*" },
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary
            };

            // Get window handle for the picker
            var hwnd = WindowNative.GetWindowHandle(this);
            InitializeWithWindow.Initialize(picker, hwnd);

            var folder = await picker.PickSingleFolderAsync();
            if (folder != null)
            {
                _scanner.AddFolder(folder.Path);
                UpdateFoldersDisplay();
            }
        }

        /// <summary>
        /// Rebuilds the sidebar from scratch: each folder gets a short label with the full path as
        /// tooltip and a remove button.
        /// </summary>
        private void UpdateFoldersDisplay()
        {
            // Labels are recomputed for the whole list because the shortest distinguishing label
            // of one folder depends on all the others.
            _folderLabels = PathLabels.ShortestDistinguishingLabels(_scanner.Folders);

            FolderList.Items.Clear();
            for (int i = 0; i < _scanner.Folders.Count; i++)
            {
                // The loop variable is copied because a C# for-loop variable is shared by all
                // iterations; without the copy every remove handler would read the final value of
                // i.
                int idx = i;
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var text = new TextBlock
                {
                    Text = _folderLabels[i],
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(4, 2, 4, 2)
                };
                ToolTipService.SetToolTip(text, _scanner.Folders[i]);
                Grid.SetColumn(text, 0);
                grid.Children.Add(text);

                var removeBtn = new Button
                {
                    Content = new FontIcon { Glyph = "\uE74D", FontSize = 12 },
                    Padding = new Thickness(4)
                };
                removeBtn.Click += (_, _) =>
                {
                    // Removing a folder makes the old results refer to a folder set that no longer
                    // exists, so results, list and diff view are all cleared before the sidebar is
                    // rebuilt.
                    _scanner.RemoveFolder(_scanner.Folders[idx]);
                    _results.Clear();
                    ResultsList.Items.Clear();
                    DiffRepeater.ItemsSource = null;
                    UpdateFoldersDisplay();
                };
                Grid.SetColumn(removeBtn, 1);
                grid.Children.Add(removeBtn);

                FolderList.Items.Add(grid);
            }
        }

        /// <summary>
        /// Scans on a worker thread while an overlay blocks the UI, then fills the result list and
        /// reports the counts; it needs at least two folders and otherwise does nothing.
        /// </summary>
        private async void Compare_Click(object sender, RoutedEventArgs e)
        {
            if (_scanner.Folders.Count < 2)
                return;

            CompareBtn.IsEnabled = false;
            LoadingOverlay.Visibility = Visibility.Visible;
            LoadingSpinner.IsActive = true;
            LoadingText.Text = "Scanning folders...";

            // The background work uses a separate FileScanner built from the current folders and
            // patterns, so the worker thread never touches the window's own scanner instance.
            var scannerCopy = new FileScanner();
            foreach (var folder in _scanner.Folders)
                scannerCopy.AddFolder(folder);
            scannerCopy.SetPatterns(_scanner.Patterns.ToList());

            // Inside the task each group is checked pair by pair until one non-identical pair is
            // found; groups with fewer than two paths stay marked unchanged.
            var results = await Task.Run(() =>
            {
                var groups = scannerCopy.Scan();

                // Pre-compute HasDifferences and DiffPercentage off the UI thread
                foreach (var group in groups)
                {
                    if (group.Paths.Count < 2)
                        continue;

                    // Both loops stop as soon as HasDifferences turns true, so a group of three
                    // identical files costs three comparisons but a difference in the first pair
                    // costs one.
                    for (int i = 0; i < group.Paths.Count && !group.HasDifferences; i++)
                    {
                        for (int j = i + 1; j < group.Paths.Count && !group.HasDifferences; j++)
                        {
                            if (!FileComparator.FilesIdentical(group.Paths[i], group.Paths[j]))
                                group.HasDifferences = true;
                        }
                    }

                    // The change share is only computed for two-file groups: it is (added +
                    // removed) / total diff lines, so 2 added and 1 removed out of 10 lines gives
                    // 0.3.
                    if (group.Paths.Count == 2 && group.HasDifferences)
                    {
                        var result = FileComparator.CompareFiles(group.Paths[0], group.Paths[1]);
                        int total = result.Lines.Count;
                        if (total > 0)
                            group.DiffPercentage = (double)(result.AddedCount + result.RemovedCount) / total;
                    }
                }

                return groups;
            });

            // From here on the code is back on the UI thread after the await, so results and
            // controls can be updated directly.
            _results = results;
            UpdateResultsDisplay();

            LoadingOverlay.Visibility = Visibility.Collapsed;
            LoadingSpinner.IsActive = false;
            CompareBtn.IsEnabled = true;

            // The subtitle and the notification show the same counts, which cover every group
            // found, not just the ones shown under the diff-only filter.
            var diffs = _results.Count(r => r.HasDifferences);
            SubtitleText.Text = _results.Count.ToString(CultureInfo.InvariantCulture) + " files found, " + diffs.ToString(CultureInfo.InvariantCulture) + " with differences";
            ShowNotification(InfoBarSeverity.Informational,
                _results.Count.ToString(CultureInfo.InvariantCulture) + " files found, " + diffs.ToString(CultureInfo.InvariantCulture) + " with differences");
        }

        /// <summary>
        /// Rebuilds the result list from _results, honouring the diff-only toggle, and updates the
        /// header with shown, total and differing counts.
        /// </summary>
        private void UpdateResultsDisplay()
        {
            // Clear selection BEFORE clearing items to avoid stale ItemsSource binding
            ResultsList.SelectedIndex = -1;
            DiffRepeater.ItemsSource = null;
            ResultsList.Items.Clear();

            // A null (indeterminate) toggle state counts as off.
            bool showDiffOnly = DiffOnlyToggle.IsChecked == true;
            int visible = 0;

            foreach (var group in _results)
            {
                if (showDiffOnly && !group.HasDifferences)
                    continue;

                visible++;
                var grid = new Grid();
                // The filename in Tag is the only link from a list row back to its FileGroup;
                // ResultsList_SelectionChanged looks the group up by it.
                grid.Tag = group.Filename;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var stack = new StackPanel { Margin = new Thickness(8, 4, 8, 4) };

                var headerText = new TextBlock
                {
                    Text = "(" + group.Paths.Count.ToString(CultureInfo.InvariantCulture) + ") " + group.Filename,
                    Foreground = group.HasDifferences ? DiffIndicator : UnchangedFg
                };
                ToolTipService.SetToolTip(headerText, group.Filename);
                stack.Children.Add(headerText);

                // A bar is only drawn when a change share was computed, which Compare_Click does
                // for two-file groups with differences.
                if (group.Paths.Count == 2 && group.HasDifferences && group.DiffPercentage > 0)
                    stack.Children.Add(CreateDiffPercentageBar(group.DiffPercentage));

                Grid.SetColumn(stack, 0);
                grid.Children.Add(stack);

                ResultsList.Items.Add(grid);
            }

            // With results present the header counts differences across all groups, while the
            // first number counts only the rows shown.
            if (_results.Count == 0)
                ComparisonHeader.Text = "No matching files found";
            else
            {
                var diffs = _results.Count(g => g.HasDifferences);
                ComparisonHeader.Text = $"{visible.ToString(CultureInfo.InvariantCulture)} of {_results.Count.ToString(CultureInfo.InvariantCulture)} files shown, {diffs.ToString(CultureInfo.InvariantCulture)} with differences";
            }
        }

        /// <summary>
        /// Builds a thin two-column bar whose star widths split green (unchanged) and red (changed)
        /// space; a share of 0.3 gives columns of 0.7* and 0.3*.
        /// </summary>
        private static Grid CreateDiffPercentageBar(double diffPercentage)
        {
            // Both ratios are clamped to 0..1 so an out-of-range share cannot give a negative star
            // width.
            double unchangedRatio = Math.Clamp(1.0 - diffPercentage, 0, 1);
            double changedRatio = Math.Clamp(diffPercentage, 0, 1);

            var bar = new Grid { Height = 2, Margin = new Thickness(0, 2, 0, 0), CornerRadius = new CornerRadius(1) };
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(unchangedRatio, GridUnitType.Star) });
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(changedRatio, GridUnitType.Star) });

            var unchangedPart = new Border { Background = BarGreen, CornerRadius = new CornerRadius(1, 0, 0, 1) };
            Grid.SetColumn(unchangedPart, 0);
            bar.Children.Add(unchangedPart);

            var changedPart = new Border { Background = BarRed, CornerRadius = new CornerRadius(0, 1, 1, 0) };
            Grid.SetColumn(changedPart, 1);
            bar.Children.Add(changedPart);

            return bar;
        }

        private void DiffOnlyToggle_Click(object sender, RoutedEventArgs e)
        {
            UpdateResultsDisplay();
        }

        /// <summary>
        /// Ignores selections that are cleared or whose group has fewer than two paths; otherwise
        /// shows the first two paths of the group.
        /// </summary>
        private void ResultsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ResultsList.SelectedItem is Grid grid
                && grid.Tag is string filename
                && _results.FirstOrDefault(r => r.Filename == filename) is FileGroup group
                && group.Paths.Count >= 2)
            {
                // Groups with three or more files get the pair picker; its first entry is the pair
                // shown below, paths 0 and 1.
                if (group.Paths.Count >= 3)
                {
                    UpdatePairCombo(group);
                    PairComboPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    PairComboPanel.Visibility = Visibility.Collapsed;
                }

                ShowComparison(group.Paths[0], group.Paths[1], group.Filename);
            }
        }

        /// <summary>
        /// Fills the pair picker with every unordered pair (i, j) with i &lt; j, each with a label
        /// and, when the pair differs, a change bar.
        /// </summary>
        private void UpdatePairCombo(FileGroup group)
        {
            // The guard stays set until the end, so clearing items and setting SelectedIndex to 0
            // below do not re-enter ShowComparison.
            _updatingPairCombo = true;
            _pairPaths = new List<string>(group.Paths);
            _pairFilename = group.Filename;
            PairCombo.Items.Clear();

            // Pairs are added in row-major order; for four paths that is (0,1), (0,2), (0,3),
            // (1,2), (1,3), (2,3), giving n·(n−1)/2 entries. PairCombo_SelectionChanged must walk
            // the same order.
            for (int i = 0; i < group.Paths.Count; i++)
            for (int j = i + 1; j < group.Paths.Count; j++)
            {
                string labelA = PathLabels.MakeComboLabel(group.Paths[i], _scanner.Folders, _folderLabels);
                string labelB = PathLabels.MakeComboLabel(group.Paths[j], _scanner.Folders, _folderLabels);

                var panel = new StackPanel { MinWidth = 280 };
                panel.Children.Add(new TextBlock { Text = $"{labelA}  vs  {labelB}" });

                // Every pair is fully diffed here on the UI thread, so the work grows with the
                // square of the number of files in the group.
                var diff = FileComparator.CompareFiles(group.Paths[i], group.Paths[j]);
                int total = diff.Lines.Count;
                if (total > 0 && diff.HasChanges)
                {
                    double pct = (double)(diff.AddedCount + diff.RemovedCount) / total;
                    panel.Children.Add(CreateDiffPercentageBar(pct));
                }

                PairCombo.Items.Add(panel);
            }

            if (PairCombo.Items.Count > 0)
                PairCombo.SelectedIndex = 0;

            _updatingPairCombo = false;
        }

        /// <summary>
        /// Turns the combo index back into a path pair by replaying the nested loop of
        /// UpdatePairCombo and counting pairs until the index is reached.
        /// </summary>
        private void PairCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingPairCombo || PairCombo.SelectedIndex < 0)
                return;

            int selectedPair = PairCombo.SelectedIndex;
            int currentPair = 0;

            // For three paths, index 2 is reached after (0,1) and (0,2), and maps to paths 1 and
            // 2.
            for (int i = 0; i < _pairPaths.Count; i++)
            for (int j = i + 1; j < _pairPaths.Count; j++)
            {
                if (currentPair == selectedPair)
                {
                    ShowComparison(_pairPaths[i], _pairPaths[j], _pairFilename);
                    return;
                }
                currentPair++;
            }
        }

        /// <summary>
        /// Records the pair as current, diffs it, sets the header and buttons, and renders the
        /// rows; reload, pair changes and copies all come back through here.
        /// </summary>
        private void ShowComparison(string? left, string? right, string filename)
        {
            _currentLeft = left;
            _currentRight = right;
            _currentFilename = filename;
            // Resetting the jump index makes Next start again from the top of the new diff.
            _currentDiffIndex = -1;

            var result = FileComparator.CompareFiles(left, right);
            _currentDiff = result;

            string leftLabel = PathLabels.MakeFileLabel(left, _scanner.Folders, _folderLabels);
            string rightLabel = PathLabels.MakeFileLabel(right, _scanner.Folders, _folderLabels);
            // A read error takes precedence in the header; otherwise the header marks the pair
            // identical when the diff has no changes.
            ComparisonHeader.Text = result.Error != null
                ? $"{leftLabel}  vs  {rightLabel} (cannot read: {result.Error})"
                : result.HasChanges
                ? $"{leftLabel}  vs  {rightLabel}"
                : $"{leftLabel}  vs  {rightLabel} (identical)";

            // The file actions are enabled even for an identical pair, while the diff navigation
            // buttons are only enabled when there is a change to jump to.
            MeldBtn.IsEnabled = true;
            CopyLeftToRightBtn.IsEnabled = true;
            CopyRightToLeftBtn.IsEnabled = true;
            ReloadBtn.IsEnabled = true;
            PrevDiffBtn.IsEnabled = result.HasChanges;
            NextDiffBtn.IsEnabled = result.HasChanges;

            DisplayDiff(result);
        }

        /// <summary>
        /// Builds one grid row per diff line with columns for left number, right number, marker and
        /// text, and hands the whole list to the repeater.
        /// </summary>
        private void DisplayDiff(DiffResult result)
        {
            // The rows must stay a List<FrameworkElement>, since ScrollToDiffLine type-checks
            // ItemsSource against exactly that type.
            var rows = new List<FrameworkElement>(result.Lines.Count);

            foreach (var line in result.Lines)
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Unchanged rows keep no background; line numbers of zero or less are rendered as
                // empty cells.
                if (line.Type != DiffLineType.Unchanged)
                    grid.Background = line.Type == DiffLineType.Added ? AddedBg : RemovedBg;

                // Left line number
                var leftNum = new TextBlock
                {
                    Text = line.LeftLine > 0 ? line.LeftLine.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    FontFamily = MonoFont,
                    FontSize = 12,
                    Foreground = LineNumFg,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Padding = new Thickness(0, 1, 4, 1)
                };
                Grid.SetColumn(leftNum, 0);
                grid.Children.Add(leftNum);

                // Right line number
                var rightNum = new TextBlock
                {
                    Text = line.RightLine > 0 ? line.RightLine.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    FontFamily = MonoFont,
                    FontSize = 12,
                    Foreground = LineNumFg,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Padding = new Thickness(0, 1, 4, 1)
                };
                Grid.SetColumn(rightNum, 1);
                grid.Children.Add(rightNum);

                // Diff marker
                var marker = new TextBlock
                {
                    Text = line.Type switch
                    {
                        DiffLineType.Added => "+",
                        DiffLineType.Removed => "-",
                        _ => " "
                    },
                    FontFamily = MonoFont,
                    FontSize = 12,
                    Foreground = line.Type switch
                    {
                        DiffLineType.Added => AddedFg,
                        DiffLineType.Removed => RemovedFg,
                        _ => UnchangedFg
                    },
                    Padding = new Thickness(2, 1, 2, 1)
                };
                Grid.SetColumn(marker, 2);
                grid.Children.Add(marker);

                // Content
                var content = new TextBlock
                {
                    Text = line.Content,
                    FontFamily = MonoFont,
                    FontSize = 12,
                    Foreground = line.Type switch
                    {
                        DiffLineType.Added => AddedFg,
                        DiffLineType.Removed => RemovedFg,
                        _ => UnchangedFg
                    },
                    TextWrapping = TextWrapping.NoWrap,
                    Padding = new Thickness(4, 1, 4, 1)
                };
                Grid.SetColumn(content, 3);
                grid.Children.Add(content);

                rows.Add(grid);
            }

            DiffRepeater.ItemsSource = rows;
        }

        /// <summary>
        /// Moves to the first changed line after the current one; each added or removed line is a
        /// stop of its own, and past the last change nothing happens.
        /// </summary>
        private void NextDiff_Click(object sender, RoutedEventArgs e)
        {
            if (_currentDiff == null)
                return;

            for (int i = _currentDiffIndex + 1; i < _currentDiff.Lines.Count; i++)
            {
                if (_currentDiff.Lines[i].Type != DiffLineType.Unchanged)
                {
                    _currentDiffIndex = i;
                    ScrollToDiffLine(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Mirror of NextDiff_Click going upward; from the initial index of -1 the loop does not
        /// run.
        /// </summary>
        private void PrevDiff_Click(object sender, RoutedEventArgs e)
        {
            if (_currentDiff == null)
                return;

            for (int i = _currentDiffIndex - 1; i >= 0; i--)
            {
                if (_currentDiff.Lines[i].Type != DiffLineType.Unchanged)
                {
                    _currentDiffIndex = i;
                    ScrollToDiffLine(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Scrolls so the chosen row sits near the middle of the viewport; an index outside the
        /// rows or a different ItemsSource type does nothing.
        /// </summary>
        private void ScrollToDiffLine(int lineIndex)
        {
            if (DiffRepeater.ItemsSource is not List<FrameworkElement> rows
                || lineIndex < 0 || lineIndex >= rows.Count)
                return;

            // The row's top-left is measured relative to the repeater, which is taken as its
            // offset within the scroll content.
            var transform = rows[lineIndex].TransformToVisual(DiffRepeater);
            var position = transform.TransformPoint(new Windows.Foundation.Point(0, 0));

            // Subtracting half the viewport centres the row: a row at Y 1000 in a 600-pixel
            // viewport scrolls to 700, while rows near the top clamp to 0.
            double viewportHalf = DiffScrollViewer.ViewportHeight / 2;
            double targetY = position.Y - viewportHalf;
            if (targetY < 0)
                targetY = 0;

            DiffScrollViewer.ChangeView(null, targetY, null);
        }

        /// <summary>
        /// Re-reads both files from disk and redraws the diff for the current pair; it needs both
        /// paths set.
        /// </summary>
        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_currentLeft) && !string.IsNullOrEmpty(_currentRight))
                ShowComparison(_currentLeft, _currentRight, Path.GetFileName(_currentLeft));
        }

        /// <summary>
        /// Starts the external Meld tool on both paths, each wrapped in double quotes; any start
        /// failure is shown as an error notification instead of being thrown.
        /// </summary>
        private void OpenInMeld_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentLeft) || string.IsNullOrEmpty(_currentRight))
                return;

            try
            {
                // With UseShellExecute the bare name "meld" is resolved by the shell rather than
                // taken as a full path.
                var psi = new ProcessStartInfo
                {
                    FileName = "meld",
                    Arguments = $"\"{_currentLeft}\" \"{_currentRight}\"",
                    UseShellExecute = true,
                };
                // Disposing the Process object only releases the handle; the started program keeps
                // running.
                using var p = Process.Start(psi);
            }
            catch (Exception ex)
            {
                ShowNotification(InfoBarSeverity.Error, "Failed to open Meld: " + ex.Message);
            }
        }

        private async void CopyLeftToRight_Click(object sender, RoutedEventArgs e)
        {
            await CopyFileWithConfirmation(_currentLeft, _currentRight);
        }

        private async void CopyRightToLeft_Click(object sender, RoutedEventArgs e)
        {
            await CopyFileWithConfirmation(_currentRight, _currentLeft);
        }

        /// <summary>
        /// Asks for confirmation showing both full paths, then copies source over destination and
        /// refreshes the group state, the list and the diff.
        /// </summary>
        private async Task CopyFileWithConfirmation(string? source, string? destination)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(destination))
                return;

            // Close is the default button, so pressing Enter cancels rather than overwrites.
            var dialog = new ContentDialog
            {
                Title = "Copy File?",
                Content = $"Source:\n{Path.GetFullPath(source)}\n\nDestination (will be overwritten):\n{Path.GetFullPath(destination)}",
                PrimaryButtonText = "Copy",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = Content.XamlRoot
            };

            // Only the Copy button goes on; Cancel or dismissing the dialog leaves both files
            // untouched.
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            {
                if (FileComparator.CopyFile(source, destination))
                {
                    ShowNotification(InfoBarSeverity.Success, "File copied successfully");

                    // Update the specific group's HasDifferences from the copied pair
                    // (only the currently viewed pair was involved; other groups are unaffected)
                    var group = _results.FirstOrDefault(r => r.Filename == _currentFilename);
                    // The group is found by the current filename; a missing group skips only the
                    // list refresh, not the diff refresh.
                    if (group != null)
                    {
                        // The flag is reset and recomputed over all pairs, because after one copy
                        // other files in the group may still differ.
                        group.HasDifferences = false;
                        for (int i = 0; i < group.Paths.Count && !group.HasDifferences; i++)
                        {
                            for (int j = i + 1; j < group.Paths.Count; j++)
                            {
                                if (!FileComparator.FilesIdentical(group.Paths[i], group.Paths[j]))
                                {
                                    group.HasDifferences = true;
                                    break;
                                }
                            }
                        }
                        // Refreshing the list clears its selection and the diff view, which is why
                        // the comparison is shown again afterwards.
                        UpdateResultsDisplay();
                    }

                    // Re-diffs the same pair so the view reflects the copied content.
                    ShowComparison(_currentLeft, _currentRight, _currentFilename);
                }
                else
                {
                    ShowNotification(InfoBarSeverity.Error, "Failed to copy file");
                }
            }
        }

        /// <summary>
        /// Shows a message in the info bar and hides it three seconds after the latest call; a new
        /// message restarts the countdown.
        /// </summary>
        private void ShowNotification(InfoBarSeverity severity, string message)
        {
            NotificationBar.Severity = severity;
            NotificationBar.Message = message;
            NotificationBar.IsOpen = true;

            // One timer serves every message; its Tick handler stops it, so it fires once per
            // Start.
            if (_notificationTimer == null)
            {
                _notificationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                _notificationTimer.Tick += (_, _) =>
                {
                    _notificationTimer.Stop();
                    NotificationBar.IsOpen = false;
                };
            }
            else
            {
                // Stopping before Start resets the interval, so a second message shown after two
                // seconds still stays for a full three.
                _notificationTimer.Stop();
            }
            _notificationTimer.Start();
        }

        /// <summary>
        /// Edits the scanner's glob patterns in a dialog; Apply stores and saves them, Cancel
        /// leaves them as they were.
        /// </summary>
        private async void Patterns_Click(object sender, RoutedEventArgs e)
        {
            var sp = new StackPanel { Spacing = 8 };
            var patternBox = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.NoWrap,
                FontFamily = MonoFont,
                Height = 200,
                Text = string.Join("\n", _scanner.Patterns)
            };
            patternBox.PlaceholderText = "*.cpp\n*.h\n*.cs\n# one pattern per line";
            sp.Children.Add(new TextBlock { Text = "Enter glob patterns (one per line, e.g. *.cpp)\nLeave empty to include all files.", TextWrapping = TextWrapping.Wrap });
            sp.Children.Add(patternBox);

            var dialog = new ContentDialog
            {
                Title = "File Patterns",
                Content = sp,
                PrimaryButtonText = "Apply",
                CloseButtonText = "Cancel",
                XamlRoot = Content.XamlRoot
            };

            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            {
                // Splitting on both '\r' and '\n' copes with either line ending; the empty pieces
                // between "\r\n" and '#' comment lines are dropped, so "*.cs\r\n# c\r\n*.h" yields
                // "*.cs" and "*.h".
                var patterns = patternBox.Text
                    .Split('\r', '\n')
                    .Select(l => l.Trim())
                    .Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith('#'))
                    .ToList();

                // The new patterns are stored and saved but take effect only on the next Compare.
                _scanner.SetPatterns(patterns);
                _scanner.SavePatterns();
            }
        }

        /// <summary>
        /// Shows an information dialog with runtime description, build configuration and the time
        /// the running assembly was last written.
        /// </summary>
        private async void About_Click(object sender, RoutedEventArgs e)
        {
            string runtime = RuntimeInformation.FrameworkDescription;
            string config = "Release";
            // The build time is the assembly file's last-write time in local time, not a value
            // recorded at build.
            DateTime buildDate = File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string buildDateString = buildDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            var dialog = new ContentDialog
            {
                Title = "About TheDivergence",
                Content = new StackPanel
                {
                    Spacing = 8,
                    Children =
                    {
                        new TextBlock { Text = "TheDivergence", FontSize = 18, FontWeight = FontWeights.Bold },
                        new TextBlock { Text = "Version 0.2.0" },
                        new TextBlock { Text = "Multi-folder file comparison tool." },
                        new TextBlock { Text = "© 2025 RallaRo", Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"] },
                        new TextBlock { Text = "License: MIT" },
                        new TextBlock { Text = $"Runtime: {runtime}\nConfig: {config}\nBuilt: {buildDateString}",
                                       FontSize = 11,
                                       Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                                       IsTextSelectionEnabled = true }
                    }
                },
                CloseButtonText = "OK",
                XamlRoot = Content.XamlRoot
            };
            await dialog.ShowAsync();
        }

        /// <summary>
        /// Offers a copy operation only when the drag carries storage items; other data is not
        /// accepted.
        /// </summary>
        private void Sidebar_DragOver(object sender, DragEventArgs e)
        {
            if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
                e.AcceptedOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation.Copy;
        }

        /// <summary>
        /// Adds every dropped folder to the scanner, then refreshes the sidebar once.
        /// </summary>
        private async void Sidebar_Drop(object sender, DragEventArgs e)
        {
            if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
            {
                var items = await e.DataView.GetStorageItemsAsync();
                foreach (var item in items)
                {
                    // Dropped files are skipped; only StorageFolder items become compare folders.
                    if (item is StorageFolder folder)
                        _scanner.AddFolder(folder.Path);
                }
                UpdateFoldersDisplay();
            }
        }

    }
}
