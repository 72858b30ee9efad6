/*
 * Provides a toggle button for the whiteboard toolbar that shows a bitmap looked up from the
 * resources by name. Its background shows whether it is on. Each click flips IsOn and raises
 * OnAction three times in a fixed order, so handlers can tell the press, the new state and the end
 * of the press apart. Setting IsOn directly only changes the background and raises no OnAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SlidePlusCore.Utility;

namespace WhiteboardControl
{
    /// <summary>
    /// The order in which a single click raises these is Pressed, then SwitchedOn or SwitchedOff,
    /// then PressedOff.
    /// </summary>
    public enum DualStateButtonAction
    {
        Pressed,
        SwitchedOn,
        SwitchedOff,
        PressedOff
    }

    public class ButtonActionEventArgs : EventArgs
    {
        public ButtonActionEventArgs(DualStateButtonAction action)
        {
            Action = action;
        }

        public DualStateButtonAction Action { get; }
    }

    /// <summary>
    /// A toolbar button showing the picture named by OnImage. Each press switches IsOn and raises
    /// OnAction three times: Pressed, then SwitchedOn or SwitchedOff, then PressedOff.
    /// </summary>
    public class ToolbarButton : Button
    {
        /// <summary>
        /// A single static brush shared by every button for the on state.
        /// </summary>
        private static readonly Brush OnBrush = new SolidColorBrush(Color.FromRgb(0xBB, 0xDE, 0xFB));
        private readonly Image _image = new Image();
        private string _onImage;
        private bool _isOn;

        public ToolbarButton()
        {
            Content = _image;
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
        }

        public event EventHandler<ButtonActionEventArgs> OnAction;

        public string Group { get; set; }

        public string OnImage
        {
            get => _onImage;
            set
            {
                _onImage = value;
                // If the name is not a resource, or the resource is not a System.Drawing.Bitmap,
                // the cast gives null and the button shows no picture.
                _image.Source = (Properties.Resources.ResourceManager.GetObject(value) as System.Drawing.Bitmap)?.ToBitmapSource(true);
            }
        }

        public bool IsOn
        {
            get => _isOn;
            set
            {
                _isOn = value;
                // The background is the only visible sign of the state.
                Background = value ? OnBrush : Brushes.Transparent;
            }
        }

        public void SetSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        protected override void OnClick()
        {
            // The base call raises Click and runs any Command before OnAction is raised.
            base.OnClick();
            OnAction?.Invoke(this, new ButtonActionEventArgs(DualStateButtonAction.Pressed));
            // The toggle sits between the events, so Pressed handlers see the old state and the
            // second event carries the new one. For example, an off button raises Pressed, then
            // SwitchedOn, then PressedOff.
            IsOn = !IsOn;
            OnAction?.Invoke(this, new ButtonActionEventArgs(IsOn ? DualStateButtonAction.SwitchedOn : DualStateButtonAction.SwitchedOff));
            OnAction?.Invoke(this, new ButtonActionEventArgs(DualStateButtonAction.PressedOff));
        }
    }
}
