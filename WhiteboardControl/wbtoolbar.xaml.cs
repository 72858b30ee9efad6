/*
 * Turns actions on a drawing toolbar's ToolbarButtons into string events for the host. On Loaded
 * it collects the buttons from its stack panels into a flat list and into lists keyed by Group,
 * switches the defaults on and announces them. After that, group members act like radio buttons
 * through TurnOffOthersForGroup. Most events pass the button's OnImage, but size events pass its
 * third underscore part. The pen-size, shape-size and backgrounds popups each pair with a toggle
 * button, and ClosePopups closes all three and switches those toggles off. SetButtonSize must run
 * before Loaded for its sizes to reach the buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace WhiteboardControl
{
    public partial class WbToolBar : UserControl
    {
        private SolidColorBrush _backgroundBrush;
        /// <summary>
        /// Set by ShiftToolBar and read by PlacePopup, which opens the popup below the bar when it
        /// sits at the top and above it otherwise.
        /// </summary>
        private bool _isAtTop = true;
        /// <summary>
        /// Last drawing tool chosen (pen, shape or highlighter, never the eraser); zoom mode
        /// switches it off.
        /// </summary>
        private ToolbarButton _lastToolButtonSelected;
        /// <summary>
        /// Height and width from SetButtonSize, read only by SetSizes during Loaded; the width
        /// stays 0 until SetButtonSize runs.
        /// </summary>
        private double _buttonSize = 40;
        private int _buttonSizeW;

        /// <summary>
        /// Every ToolbarButton found directly in the scanned stack panels; TurnOnButton and
        /// TurnOffButton search it by OnImage.
        /// </summary>
        private readonly List<ToolbarButton> _buttons = new List<ToolbarButton>();
        /// <summary>
        /// Buttons with a non-empty Group, keyed by that Group; TurnOffOthersForGroup expects each
        /// group it meets to be registered here.
        /// </summary>
        private Dictionary<string, List<ToolbarButton>> _groups = new Dictionary<string, List<ToolbarButton>>();

        public WbToolBar()
        {
            InitializeComponent();
            // Only the backgrounds popup uses PlacePopup here.
            PopupBackgrounds.CustomPopupPlacementCallback += PlacePopup;
        }

        /// <summary>
        /// WPF tries the returned placements in order and uses the first that fits on screen. For a
        /// 40-high target the first one puts the popup at y = 40 when the bar is at the top and at
        /// y = -60 otherwise; the fixed (50, 100) offset is the fallback.
        /// </summary>
        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            var rightPosition = new CustomPopupPlacement(new Point(50, 100), PopupPrimaryAxis.Vertical);
            var topPosition = new CustomPopupPlacement(new Point(0, _isAtTop ? targetSize.Height : -(targetSize.Height * 1.5)), PopupPrimaryAxis.Horizontal);
            return new[] { topPosition, rightPosition };
        }

        public delegate void ToolActionDelegate(string action);

        public enum ToolbarShift
        {
            Up,
            Down
        }



        public event ToolActionDelegate OnToolSelected;

        public event ToolActionDelegate OnBackgroundSelected;

        public event ToolActionDelegate OnUndoSelected;

        public event ToolActionDelegate OnPenColorSelected;
        public event ToolActionDelegate OnShapeColorSelected;
        public event ToolActionDelegate OnHlColorSelected;

        public event ToolActionDelegate OnPenSizeSelected;
        public event ToolActionDelegate OnShapeSizeSelected;

        public event ToolActionDelegate OnSaveAsSlide;
        public event ToolActionDelegate OnTouchZoomSelected;

        /// <summary>
        /// Hides the backgrounds popup and opens or closes the pen-size popup to match the toggle's
        /// new state.
        /// </summary>
        private void ButtonPenSize_OnOnAction(object sender, ButtonActionEventArgs args)
        {
            PopupBackgrounds.IsOpen = false;
            ButtonBackground.IsOn = false;
            PopupPenSize.PlacementTarget = ButtonPenSize;
            PopupPenSize.IsOpen = ButtonPenSize.IsOn;
        }

        private void ButtonPen_OnOnAction(object sender, ButtonActionEventArgs args)
        {
            ShowPenColors();
        }

        private void ShowPenColors()
        {
            ButtonShapeSize.Visibility = Visibility.Collapsed;
            ButtonPenSize.Visibility = Visibility.Visible;
            StackPanelPenColors.Visibility = Visibility.Visible;
            StackPanelShapeColors.Visibility = Visibility.Collapsed;
            StackPanelHlColors.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the shape-size button and shape palette taking layout
        /// space while the highlighter palette shows.
        /// </summary>
        private void ShowHlColors()
        {
            ButtonShapeSize.Visibility = Visibility.Hidden;
            ButtonPenSize.Visibility = Visibility.Collapsed;
            StackPanelPenColors.Visibility = Visibility.Collapsed;
            StackPanelHlColors.Visibility = Visibility.Visible;
            StackPanelShapeColors.Visibility = Visibility.Hidden;
        }

        private void ShowShapeColors()
        {
            ButtonShapeSize.Visibility = Visibility.Visible;
            ButtonPenSize.Visibility = Visibility.Collapsed;
            StackPanelPenColors.Visibility = Visibility.Collapsed;
            StackPanelHlColors.Visibility = Visibility.Collapsed;
            StackPanelShapeColors.Visibility = Visibility.Visible;
        }

        private void ButtonHighlighter_OnOnAction(object sender, ButtonActionEventArgs args)
        {
            ShowHlColors();
        }

        /// <summary>
        /// Called by the host on canvas presses, so any open popup closes once drawing starts.
        /// </summary>
        public void MousePressedOnCanvas()
        {
            ClosePopups();
        }

        private void WbToolBar_OnLoaded(object sender, RoutedEventArgs e)
        {

            // Buttons must be collected first, because TurnOnButton searches only _buttons; the
            // names given are OnImage values.
            GetAllButtons();
            TurnOnButton("black");
            TurnOnButton("hlyellow");
            TurnOnButton("pen");
            TurnOnButton("bg1");
            TurnOnButton("pen_size_1");
            SetSizes();

            // Starts the bar at the top and sends colour black and size 1 for both pen and shapes
            // to the host, matching the buttons switched on above.
            ShiftToolBar(ToolbarShift.Up);
            OnShapeColorSelected?.Invoke("black");
            OnShapeSizeSelected?.Invoke("1");
            OnPenColorSelected?.Invoke("black");
            OnPenSizeSelected?.Invoke("1");

            // System.Drawing parses the hex string, and its ARGB parts are copied into a WPF
            // Color.
            var c = System.Drawing.ColorTranslator.FromHtml("#EEEEEE");
            _backgroundBrush = new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
            Background = _backgroundBrush;
            _lastToolButtonSelected = ButtonPen;
            _lastToolButtonSelected.IsOn = true;
            // Pins Width to the width laid out at load time, so it no longer follows its content.
            Width = ActualWidth;
        }

        /// <summary>
        /// Toolbar buttons get width _buttonSizeW and height _buttonSize. The size-popup buttons
        /// are squares of the width. Background swatches are squares 1.5 times ButtonBackground's
        /// Width, e.g. 60 for a width of 40.
        /// </summary>
        private void SetSizes()
        {
            foreach (var b in _buttons)
            {
                b.SetSize(_buttonSizeW, _buttonSize);
            }

            foreach (var c in StackPanelPenSizes.Children)
            {
                (c as ToolbarButton)?.SetSize(_buttonSizeW, _buttonSizeW);
            }

            foreach (var c in StackPanelShapeSizes.Children)
            {
                (c as ToolbarButton)?.SetSize(_buttonSizeW, _buttonSizeW);
            }

            var ss = ButtonBackground.Width * 1.5;
            foreach (var c in StackPanelBackgrounds.Children)
            {
                (c as ToolbarButton)?.SetSize(ss, ss);
            }
        }

        /// <summary>
        /// Does nothing for an ungrouped button or one that was just switched off, so a toggle can
        /// go off without touching its group; otherwise every other member of its group goes off.
        /// </summary>
        private void TurnOffOthersForGroup(ToolbarButton tb)
        {
            if (string.IsNullOrEmpty(tb.Group)) return;

            if (!tb.IsOn)
            {
                return;
            }

            foreach (var but in _groups[tb.Group])
            {
                if (but != tb)
                {
                    but.IsOn = false;
                }
            }
        }

        /// <summary>
        /// Matches by OnImage, so every button with that name changes, and group siblings are left
        /// alone.
        /// </summary>
        public void TurnOffButton(string name)
        {
            foreach (var but in _buttons)
            {
                if (but.OnImage == name)

                {
                    but.IsOn = false;
                }
            }
        }

        /// <summary>
        /// Like TurnOffButton, sets IsOn directly without switching other group members off.
        /// </summary>
        public void TurnOnButton(string name)
        {
            foreach (var but in _buttons)
            {
                if (but.OnImage == name)

                {
                    but.IsOn = true;
                }

            }

        }

        private void GetAllButtons()
        {
            AddButtonsFor(StackPanelLeft);
            AddButtonsFor(StackPanelRight);
            AddButtonsFor(StackPanelPenColors);
            AddButtonsFor(StackPanelHlColors);
            AddButtonsFor(SpPenColorSize);
            AddButtonsFor(StackPanelBackgrounds);
            AddButtonsFor(StackPanelPenSizes);
            AddButtonsFor(StackPanelShapeSizes);
            AddButtonsFor(StackPanelShapeColors);
        }

        /// <summary>
        /// Scans only direct children and skips any child that isn't a ToolbarButton.
        /// </summary>
        private void AddButtonsFor(StackPanel sp)
        {
            foreach (var el in sp.Children)
            {
                var button = el as ToolbarButton;
                if (button == null) continue;
                _buttons.Add(button);
                if (string.IsNullOrEmpty(button?.Group)) continue;
                AddGroupButton(button);
            }
        }

        private void AddGroupButton(ToolbarButton tb)
        {
            if (_groups.ContainsKey(tb.Group))
            {
                _groups[tb.Group].Add(tb);
            }
            else
            {
                _groups.Add(tb.Group, new List<ToolbarButton>() { tb });
            }
        }

        /// <summary>
        /// Each colour handler (shape, pen, highlighter) closes popups, makes the chosen swatch the
        /// only one on in its group and passes its OnImage to the host as the colour name.
        /// </summary>
        private void OnShapeColor(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            ClosePopups();

            TurnOffOthersForGroup(tb);
            OnShapeColorSelected?.Invoke(tb.OnImage);
        }

        private void OnPenColor(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            ClosePopups();
            TurnOffOthersForGroup(tb);
            OnPenColorSelected?.Invoke(tb.OnImage);
        }

        private void OnHlColor(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            ClosePopups();
            TurnOffOthersForGroup(tb);
            OnHlColorSelected?.Invoke(tb.OnImage);
        }

        private void ButtonTool_OnOnAction(object sender, ButtonActionEventArgs args)
        {
            // A Pressed or PressedOff action raises nothing; only other actions reach the tool
            // switch.
            if (args.Action == DualStateButtonAction.Pressed || args.Action == DualStateButtonAction.PressedOff) return;

            ClosePopups();

            var tb = sender as ToolbarButton;
            if (tb == null) return;

            TurnOffOthersForGroup(tb);


            // Drawing tools switch the visible palette and become the tool zoom mode later turns
            // off. The eraser hides the palettes but isn't recorded, since zoom mode turns it off
            // by name. Any other name changes no visibility but is still forwarded.
            switch (tb.OnImage)
            {
                case "pen":
                    ShowPenColors();
                    _lastToolButtonSelected = tb;
                    break;

                case "arrow":
                case "line":
                case "rectangle":
                case "ellipse":
                    ShowShapeColors();
                    _lastToolButtonSelected = tb;
                    break;
                case "highlighter":
                    ShowHlColors();
                    _lastToolButtonSelected = tb;
                    break;
                case "eraser":
                    HideColors();
                    break;
            }
            OnToolSelected?.Invoke(tb.OnImage);
        }

        private void ToolbarButton_OnOnAction(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;
            // Only the background toggle is handled. It closes both size popups and opens or
            // closes the backgrounds popup to match its own state.
            if (tb.OnImage == "background")
            {
                PopupPenSize.IsOpen = false;
                ButtonPenSize.IsOn = false;
                PopupShapeSize.IsOpen = false;
                ButtonShapeSize.IsOn = false;
                PopupBackgrounds.PlacementTarget = ButtonBackground;
                PopupBackgrounds.IsOpen = tb.IsOn;
            }
        }

        /// <summary>
        /// The picked background becomes the only one on in its group, and the popup and its toggle
        /// close before the host is told.
        /// </summary>
        private void Background_OnAction(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            TurnOffOthersForGroup(tb);

            ButtonBackground.IsOn = false;
            PopupBackgrounds.IsOpen = false;
            OnBackgroundSelected?.Invoke(tb.OnImage);
        }

        public void ShiftToolBar(ToolbarShift shift)
        {
            ClosePopups();
            // Only the button that moves the bar the other way stays visible.
            ShiftUp.Visibility = shift == ToolbarShift.Down ? Visibility.Visible : Visibility.Collapsed;
            ShiftDown.Visibility = shift == ToolbarShift.Up ? Visibility.Visible : Visibility.Collapsed;
            VerticalAlignment = shift == ToolbarShift.Up ? VerticalAlignment.Top : VerticalAlignment.Bottom;
            _isAtTop = shift == ToolbarShift.Up;
        }

        private void OnShift_Action(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            ShiftToolBar(tb.OnImage == "shift_up" ? ToolbarShift.Up : ToolbarShift.Down);
            // Switching the shift button straight off makes it behave as a momentary button.
            tb.IsOn = false;
        }

        private void OnUndoRedo_Action(object sender, ButtonActionEventArgs args)
        {
            // Undo and redo fire only on PressedOff and pass OnImage, so the host can tell which
            // one was used.
            if (args.Action != DualStateButtonAction.PressedOff) return;
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            ClosePopups();
            OnUndoSelected?.Invoke(tb.OnImage);
        }

        /// <summary>
        /// Same pairing as the pen-size toggle, for the shape-size popup.
        /// </summary>
        private void ButtonShapeSize_OnOnAction(object sender, ButtonActionEventArgs args)
        {
            PopupBackgrounds.IsOpen = false;
            ButtonBackground.IsOn = false;
            PopupShapeSize.PlacementTarget = ButtonShapeSize;
            PopupShapeSize.IsOpen = ButtonShapeSize.IsOn;
        }

        private void OnShapeSize_Action(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            // Splits the name on underscores and takes the third part, so "shape_size_2" gives
            // "2"; the name needs at least three parts.
            var sz = tb.OnImage.Split('_')[2];

            TurnOffOthersForGroup(tb);
            OnShapeSizeSelected?.Invoke(sz);

            PopupShapeSize.IsOpen = false;
            ButtonShapeSize.IsOn = false;
        }

        private void OnPenSize_Action(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            // Same rule as shape sizes: "pen_size_1" yields "1", the value Loaded sends by
            // default.
            var sz = tb.OnImage.Split('_')[2];

            TurnOffOthersForGroup(tb);
            OnPenSizeSelected?.Invoke(sz);

            PopupPenSize.IsOpen = false;
            ButtonPenSize.IsOn = false;
        }

        private void OnTouchZoom_Action(object sender, ButtonActionEventArgs args)
        {
            var tb = sender as ToolbarButton;
            if (tb == null) return;

            ClosePopups();
            // zoom_mode switches off the last drawing tool and the eraser and hides the palettes;
            // any other OnImage from this button is only forwarded.
            if (tb.OnImage == "zoom_mode")
            {
                _lastToolButtonSelected.IsOn = false;
                TurnOffButton("eraser");
                HideColors();
            }
            OnTouchZoomSelected?.Invoke(tb.OnImage);
        }

        private void ClosePopups()
        {
            PopupPenSize.IsOpen = false;
            PopupShapeSize.IsOpen = false;
            PopupBackgrounds.IsOpen = false;
            ButtonPenSize.IsOn = false;
            ButtonShapeSize.IsOn = false;
            ButtonBackground.IsOn = false;
        }

        private void HideColors()
        {
            // The pen-size button and shape palette are Hidden, keeping their layout space, while
            // the others collapse.
            ButtonPenSize.Visibility = Visibility.Hidden;
            ButtonShapeSize.Visibility = Visibility.Collapsed;
            StackPanelHlColors.Visibility = Visibility.Collapsed;
            StackPanelPenColors.Visibility = Visibility.Collapsed;
            StackPanelShapeColors.Visibility = Visibility.Hidden;
        }

        private void ButtonSaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            // The host gets an empty string; this event carries no data.
            OnSaveAsSlide?.Invoke("");
        }

        public void EnableSaveAsSlide(bool enable)
        {
            ButtonSaveAs.IsEnabled = enable;
        }

        /// <summary>
        /// h sets both the button height and the control's Height; w is the button width, also used
        /// for the square size buttons.
        /// </summary>
        public void SetButtonSize(int h, int w)
        {
            _buttonSize = h;
            _buttonSizeW = w;
            Height = h;
        }






        /// <summary>
        /// Swaps the save-as icon for its hover version while the pointer is over it; MouseLeave
        /// swaps it back.
        /// </summary>
        private void SaveAsImage_MouseEnter(object sender, MouseEventArgs e)
        {
            SaveAsImage.Visibility = Visibility.Collapsed;
            SaveAsImageHover.Visibility = Visibility.Visible;
        }

        private void SaveAsImage_MouseLeave(object sender, MouseEventArgs e)
        {
            SaveAsImageHover.Visibility = Visibility.Collapsed;
            SaveAsImage.Visibility = Visibility.Visible;
        }
    }
}
