/*
 * Shows one whiteboard background entry (white, black, ruled, empty, slide or image) as a tile and
 * turns user actions into events for a host to handle. Assigning Entry redraws the tile through
 * UpdateView. ExecuteCommand is reached through the SelectorCommand returned by
 * ApplicationCommand: it either raises GetSlide or GetImage so the host can supply content, or
 * replaces the entry with a new one of the chosen type and raises SaveEntry. Title edits are
 * written back to Entry when focus leaves the text box, and taps outside edit mode raise UseThis.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DialogViews.Annotations;
using SlidePlusCore;
using SlidePlusCore.Services;
using SlidePlusCore.Utility;
using DialogViews.Properties;
using MaterialDesignThemes.Wpf;

namespace DialogViews.Whiteboard
{
    /// <summary>
    /// Interaction logic for BackgroundSelector.xaml
    /// </summary>
    public partial class BackgroundSelector : UserControl, INotifyPropertyChanged
    {
        private WbEntry _entry;
        private readonly WhiteBoardStorage _storage;
        private string _slideTitle;
        private bool _cannotEdit;
        private bool _isEditMode;
        private bool _isSelectionMode;
        /// <summary>
        /// Set when a slide or image is requested, so that the next UpdateView focuses the title
        /// box and selects its text, then clears itself so this happens only once.
        /// </summary>
        private bool _selectNext;
        private bool _showUnderline;

        /// <summary>
        ///     a request to save the entire class, raised by ApplicationCommand
        /// </summary>
        public event Action<BackgroundSelector> SaveEntry;

        /// <summary>
        ///     a request to select a slide, raised by ApplicationCommand
        /// </summary>
        public event Action<BackgroundSelector> GetSlide;

        /// <summary>
        ///     a request to get an image, raised by ApplicationCommand
        /// </summary>
        public event Action<BackgroundSelector> GetImage;

        /// <summary>
        ///     a request to remove a slide, raised by ApplicationCommand
        /// </summary>
        public event Action<BackgroundSelector> RemoveSlide;

        /// <summary>
        ///     a request to use this slide, raised by clicking
        /// </summary>
        public event Action<BackgroundSelector> UseThis;

        public BackgroundSelector()
        {
            // Storage is created once per control from the login email at construction time and is
            // used to load slide and image bitmaps by file id.
            _storage = new WhiteBoardStorage(AccountData.LogInEmail);
            InitializeComponent();
        }

        public WbEntry Entry
        {
            get => _entry;
            // Every assignment redraws the tile; UpdateView reads the entry's Type, so the value
            // must not be null.
            set
            {
                _entry = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Each read creates a new command object that only forwards its parameter to
        /// ExecuteCommand.
        /// </summary>
        public SelectorCommand ApplicationCommand => new SelectorCommand(this);

        public string SlideTitle
        {
            get => _slideTitle;
            set
            {
                _slideTitle = value;
                OnPropertyChanged();
            }
        }

        public bool CannotEdit
        {
            get => _cannotEdit;
            set
            {
                _cannotEdit = value;
                OnPropertyChanged();
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                _isEditMode = value;
                OnPropertyChanged();
                //an opposite of it
                IsSelectionMode = !_isEditMode;
            }
        }

        public bool IsSelectionMode
        {
            get => _isSelectionMode;
            set
            {
                _isSelectionMode = value;
                OnPropertyChanged();
            }
        }

        public bool ShowUnderline
        {
            get => _showUnderline;
            set
            {
                _showUnderline = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Make this represent current state
        /// </summary>
        private void UpdateView()
        {
            // Resets the background to white and hides the empty placeholder first, so nothing
            // from the previous entry type carries over. For example, switching from BlackPaper to
            // LineRuled would otherwise leave the ruled image on a black background.
            ImageContainer.Background = new SolidColorBrush(Colors.White);
            GridEmpty.Visibility = Visibility.Hidden;
            switch (_entry.Type)
            {
                case WbEntryType.WhitePaper:
                    WbImage.Source = null;
                    ImageContainer.Background = new SolidColorBrush(Colors.White);
                    break;
                case WbEntryType.BlackPaper:
                    WbImage.Source = null;
                    ImageContainer.Background = new SolidColorBrush(Colors.Black);
                    break;
                case WbEntryType.LineRuled:
                    WbImage.Source = Properties.Resources.ruled.ToBitmapSource(true);
                    break;
                case WbEntryType.Empty:
                    GridEmpty.Visibility = Visibility.Visible;
                    break;
                // Slides and images both load their bitmap from storage by the entry's FileId.
                case WbEntryType.Slide:
                case WbEntryType.Image:
                    WbImage.Source = _storage.GetBitmapImage(Entry.FileId);
                    break;
            }

            SlideTitle = Entry.Title;
            // Only slide entries have an editable title. Every other type shows the read-only text
            // block and hides the text box.
            CannotEdit = _entry.Type != WbEntryType.Slide;
            TextBlockTitle.Visibility = CannotEdit ? Visibility.Visible : Visibility.Collapsed;
            TextBoxTitle.Visibility = CannotEdit ? Visibility.Collapsed : Visibility.Visible;
            if (_selectNext)
            {
                _selectNext = false;
                TextBoxTitle.Focus();
                TextBoxTitle.Select(0, TextBlockTitle.Text.Length);
            }
        }

        /// <summary>
        /// Slide and Image don't change Entry here. They only raise GetSlide or GetImage and arm
        /// the title selection for the next redraw. Any other type replaces the entry, but only
        /// when it differs from the current type, so picking the same type again does nothing.
        /// </summary>
        public void ExecuteCommand(WbEntryType param)
        {
            switch (param)
            {
                case WbEntryType.Slide:
                    _selectNext = true;
                    GetSlide?.Invoke(this);
                    return;
                case WbEntryType.Image:
                    _selectNext = true;
                    GetImage?.Invoke(this);
                    return;
            }

            if (Entry.Type != param)
            {
                // RemoveSlide is raised before Entry is replaced, so handlers still see the old
                // slide entry on the sender.
                if (Entry.Type == WbEntryType.Slide)
                    RemoveSlide?.Invoke(this);
                // The new entry keeps the old Position. For example, a Slide at position 3
                // switched to WhitePaper raises RemoveSlide, becomes a WhitePaper entry at
                // position 3, then redraws and raises SaveEntry.
                Entry = WhiteBoardStorage.MakeEntry(Entry.Position, param);
                SaveAndUpdate();
            }
        }

        private void SaveAndUpdate()
        {
            // Redraws before raising SaveEntry, so handlers see a view that matches the new entry.
            UpdateView();
            SaveEntry?.Invoke(this);
        }

        #region On descendant changes

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Local event handlers

        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
            TryUpdateTitle();
        }

        /// <summary>
        /// Both LostFocus and LostKeyboardFocus call this. It saves only for editable slide entries
        /// and only when the bound text differs from Entry.Title, so one edit triggers at most one
        /// SaveEntry.
        /// </summary>
        private void TryUpdateTitle()
        {
            if (CannotEdit) return;
            if (SlideTitle == Entry.Title) return;
            Entry.Title = SlideTitle;
            SaveEntry?.Invoke(this);
        }

        private void UIElement_OnIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The underline follows whether the title text box itself has focus.
            ShowUnderline = TextBoxTitle.IsFocused;
        }

        private void UIElement_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ShowUnderline = false;
            TryUpdateTitle();
        }

        #endregion

        private void ImageContainer_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // In edit mode the click passes through to the inner controls. Otherwise it is marked
            // handled and raises UseThis. The touch and stylus handlers below apply the same rule.
            if (IsEditMode) return;
            e.Handled = true;
            UseThis?.Invoke(this);
        }

        private void ImageContainer_OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (IsEditMode) return;
            e.Handled = true;
            UseThis?.Invoke(this);
        }

        private void ImageContainer_OnPreviewStylusButtonUp(object sender, StylusButtonEventArgs e)
        {
            if (IsEditMode) return;
            e.Handled = true;
            UseThis?.Invoke(this);
        }

        private void BackgroundSelector_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hand cursor is set only from the edit mode at load time; later changes to
            // IsEditMode don't update it.
            if (!IsEditMode)
                Cursor = Cursors.Hand;
        }

        private void BackgroundSelector_OnInitialized(object sender, EventArgs e)
        {
        }

        private void TextBoxTitle_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter moves focus out of the text box, which fires the lost-focus handlers
            // and so commits the title.
            if (e.Key == Key.Return)
                TextBoxTitle.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
        }

        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse press as handled so it doesn't bubble up to ancestor elements.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Bridges XAML command bindings to ExecuteCommand. The parameter must be a boxed WbEntryType:
    /// any other type fails the cast with an InvalidCastException, and null fails with a
    /// NullReferenceException.
    /// </summary>
    public class SelectorCommand : ICommand
    {
        private readonly BackgroundSelector _selector;

        public SelectorCommand(BackgroundSelector selector)
        {
            _selector = selector;
        }

        public void Execute(object parameter)
        {
            _selector.ExecuteCommand((WbEntryType) parameter);
        }

        #region ICommand Members

        /// <summary>
        /// Always executable, and CanExecuteChanged is never raised, so bound buttons stay enabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        #endregion
    }
}
