/*
 * Shows a picture with a CroppingAdorner over it, and on Save raises SaveOriginalImage and then
 * SaveCroppedImage before closing. SetImage supplies the picture, and Save does nothing until it
 * has been called. Cropper is only created in Window_Loaded, so the mouse handler and Save depend
 * on the window having loaded first.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CroppingImageLibrary;

namespace DialogViews.Dialogs;

/// <summary>
/// Shows a picture for the user to select the part to keep; Save hands on the whole picture and the
/// selected part.
/// </summary>
public partial class CroppingWindow : Window
{
    private BitmapImage _original;

    public CroppingAdorner Cropper;

    public event Action<BitmapImage> SaveOriginalImage;
    public event Action<BitmapFrame> SaveCroppedImage;

    public CroppingWindow()
    {
        InitializeComponent();
    }

    public void SetImage(string path)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole picture during EndInit instead of on demand.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(path);
        image.EndInit();
        SetImage(image);
    }

    public void SetImage(BitmapImage image)
    {
        _original = image;
        CropImage.Source = image;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Cropper = new CroppingAdorner(CropImage);
        // The adorner layer only exists once CropImage is in a loaded visual tree, which is why
        // this runs on Loaded rather than in the constructor.
        AdornerLayer.GetAdornerLayer(CropImage).Add(Cropper);
    }

    private void RootGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Capturing the mouse keeps the drag going when the pointer leaves the adorner.
        Cropper.CaptureMouse();
        Cropper.MouseLeftButtonDownEventHandler(sender, e);
    }

    private void SaveButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_original == null) return;
        SaveOriginalImage?.Invoke(_original);
        SaveCroppedImage?.Invoke(Cropper.GetCroppedBitmapFrame());
        Close();
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
