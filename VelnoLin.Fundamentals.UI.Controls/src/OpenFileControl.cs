/*
 * Wraps Microsoft.Win32.OpenFileDialog as an element whose settings are properties, several of
 * them bindable. Launch stores a callback and starts a DispatcherTimer. On the timer's first tick
 * it stops, a dialog is built from the current properties and shown modally, and the resulting
 * filter, directory, title and file names are copied back before the callback receives the dialog
 * result.
 */
namespace VelnoLin.Fundamentals.UI.Controls {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Microsoft.Win32;

    public class OpenFileControl : ContentControl {
        #region Static Fields

        public static readonly DependencyProperty DefaultExtProperty = DependencyProperty.Register(
            "DefaultExt", typeof(string), typeof(OpenFileControl));

        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(
            "FileName", typeof(string), typeof(OpenFileControl));

        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
            "Filter", typeof(string), typeof(OpenFileControl));

        public static readonly DependencyProperty InitialDirectoryProperty = DependencyProperty.Register(
            "InitialDirectory", typeof(string), typeof(OpenFileControl));

        public static readonly DependencyProperty OpenFileProperty = DependencyProperty.Register(
            "OpenFile", typeof(Stream), typeof(OpenFileControl));

        public static readonly DependencyProperty OpenFilesProperty = DependencyProperty.Register(
            "OpenFiles", typeof(Stream[]), typeof(OpenFileControl));

        public static readonly DependencyProperty OwnerProperty = DependencyProperty.Register(
            "Owner", typeof(Window), typeof(OpenFileControl));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(OpenFileControl));

        #endregion

        #region Instance Fields

        /// <summary>
        /// The timer moves the showing of the dialog out of the Launch call. _onReady holds the
        /// callback from the most recent Launch.
        /// </summary>
        private DispatcherTimer _loadTimer;
        private Action<bool?> _onReady;

        #endregion

        #region Constructors

        /// <summary>
        /// Seeds the properties from a fresh dialog, so an unconfigured control shows the dialog's
        /// own defaults.
        /// </summary>
        public OpenFileControl() {
            OpenFileDialog dlg = new OpenFileDialog();

            Filter = dlg.Filter;
            DefaultExt = dlg.DefaultExt;
            InitialDirectory = dlg.InitialDirectory;
            Title = dlg.Title;
            Multiselect = dlg.Multiselect;
            CheckFileExists = dlg.CheckFileExists;
            CheckPathExists = dlg.CheckPathExists;
            ShowReadOnly = dlg.ShowReadOnly;
            ValidateNames = dlg.ValidateNames;
            AddExtension = dlg.AddExtension;

            // Application.Current must exist when the control is constructed, because its main
            // window becomes the default owner.
            Owner = Application.Current.MainWindow;
            // With no Interval set, the timer ticks on the next dispatcher pass at Background
            // priority, after pending layout and input work.
            _loadTimer = new DispatcherTimer();
        }

        #endregion

        #region Instance Methods

        public void Launch(Action<bool?> onReady) {
            _onReady = onReady;
            // Subscribing here and unsubscribing in the tick handler ties one tick to one Launch.
            _loadTimer.Tick -= _loadTimer_Tick;
            _loadTimer.Tick += _loadTimer_Tick;
            _loadTimer.Start();
        }

        private void _loadTimer_Tick(object sender, EventArgs e) {
            // Stopping first keeps the timer from ticking again while the modal dialog runs its
            // own message loop.
            _loadTimer.Stop();
            _loadTimer.Tick -= _loadTimer_Tick;
            WrapMicrosoftWin32OpenFileDialog();
        }

        private void WrapMicrosoftWin32OpenFileDialog() {
            // A new dialog is made for each launch, so state from an earlier dialog carries over
            // only through the properties copied below.
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = Filter;
            dlg.DefaultExt = DefaultExt;
            dlg.InitialDirectory = InitialDirectory;
            dlg.FileName = FileName;
            dlg.Title = Title;
            dlg.Multiselect = Multiselect;
            dlg.CheckFileExists = CheckFileExists;
            dlg.CheckPathExists = CheckPathExists;
            dlg.ShowReadOnly = ShowReadOnly;
            dlg.ValidateNames = ValidateNames;
            dlg.AddExtension = AddExtension;

            bool? result = null;

            if (Owner != null) {
                // Owner is typed object, so it is cast back to Window for the owned, modal call.
                result = dlg.ShowDialog(Owner as Window);
            } else {
                result = dlg.ShowDialog();
            }

            // Values are copied back whatever the result, so after a cancel FileName and FileNames
            // hold what the dialog reports rather than being cleared.
            Filter = dlg.Filter;
            DefaultExt = dlg.DefaultExt;
            InitialDirectory = dlg.InitialDirectory;
            Title = dlg.Title;
            FileName = dlg.FileName;
            FileNames = dlg.FileNames.ToList();

            // The callback receives true when the user confirmed a selection and false when the
            // dialog was cancelled.
            if (_onReady != null) {
                _onReady(result);
            }
        }

        #endregion

        #region Instance Properties

        public string DefaultExt {
            get => (string)GetValue(DefaultExtProperty);
            set => SetValue(DefaultExtProperty, value);
        }

        public string FileName {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        /// <summary>
        /// Null until a dialog has been shown, then replaced with a new list after each one.
        /// </summary>
        public List<string> FileNames { get; private set; }

        public string Filter {
            get => (string)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        public string InitialDirectory {
            get => (string)GetValue(InitialDirectoryProperty);
            set => SetValue(InitialDirectoryProperty, value);
        }

        public object Owner {
            get => GetValue(OwnerProperty);
            set => SetValue(OwnerProperty, value);
        }

        public string Title {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// These flags are plain CLR properties, so unlike the ones above they cannot be targets of
        /// bindings or styles.
        /// </summary>
        public bool AddExtension { get; set; }

        public bool Multiselect { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }

        public bool ShowReadOnly { get; set; }

        public bool ValidateNames { get; set; }

        #endregion
    }
}
