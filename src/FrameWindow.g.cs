using System.Windows;

namespace SocketIOSample
{
    public partial class FrameWindow : Window
    {
        public FrameWindow()
        {
            InitializeComponent();
        }
    }
}
