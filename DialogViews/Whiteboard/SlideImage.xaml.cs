/*
 * Holds a single bitmap together with an id string. AddImage shows the image and the delete grid
 * GridX, while ClearImage removes the image, hides the grid and resets the id to empty. Releasing
 * the left mouse button on the grid raises DeleteImage with the current id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DialogViews.Whiteboard
{
    /// <summary>
    /// Interaction logic for SlideImage.xaml
    /// </summary>
    public partial class SlideImage : UserControl
    {

        public SlideImage()
        {
            InitializeComponent();
        }

        public void AddImage(BitmapImage img, string tag)
        {
            WbImage.Source = img;
            ImageId = tag;
            GridX.Visibility = Visibility.Visible;
        }
        
        public String ImageId { get; set; }

        public event Action<string> DeleteImage;

        private void Grid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DeleteImage?.Invoke(ImageId);
        }

        public void ClearImage()
        {
            WbImage.Source = null;
            ImageId = "";
            GridX.Visibility = Visibility.Collapsed;
        }
    }
}
