using System;
using System.Windows;
using System.Windows.Controls;

namespace SocketIOSample
{
    public partial class MainWindow : Window
    {
        private readonly Client _client;

        public MainWindow()
        {
            InitializeComponent();

            // Every "-->" and "<--" line goes to the log
            Console.SetOut(new TextBoxWriter(LogTextBox));

            _client = new Client();
            ManagersListBox.ItemsSource = _client.Managers;
        }

        private Manager SelectedManager => ManagersListBox.SelectedItem as Manager;

        private Channel SelectedChannel => ChannelsListBox.SelectedItem as Channel;

        /*
         * GUI callback functions
         * 
         *      Window_Closed
         *      Connect_Click
         *      Disconnect_Click
         *      Refresh_Click
         *      CustomRequest_Click
         *      Managers_SelectionChanged
         *      ManagerGetProps_Click
         *      ManagerSetProps_Click
         *      ManagerRemoveProps_Click
         *      Start_Click
         *      Stop_Click
         *      Info_Click
         *      Frame_Click
         *      ChannelGetProps_Click
         *      ChannelSetProps_Click
         *      ChannelRemoveProps_Click
         *      WebGuestGet_Click
         *      WebGuestSet_Click
         * 
         * */

        #region Window_Closed

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                _client.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Connect_Click

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _client.Connect(SignalingTextBox.Text, RoomTextBox.Text, UsernameTextBox.Text, PasswordBox.Password);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Disconnect_Click

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _client.Disconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Refresh_Click

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _client.Refresh();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region CustomRequest_Click

        private void CustomRequest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new CustomRequestWindow(_client) { Owner = this }.Show();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Managers_SelectionChanged

        private void Managers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SelectedManager?.EnumerateChannels();
                SelectedManager?.EnumerateDevices();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region ManagerGetProps_Click

        private async void ManagerGetProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var manager = SelectedManager;
                if (manager != null) ManagerPropValueTextBox.Text = await manager.GetProps(ManagerPropNameTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region ManagerSetProps_Click

        private void ManagerSetProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedManager?.SetProps(ManagerPropNameTextBox.Text, ManagerPropValueTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region ManagerRemoveProps_Click

        private void ManagerRemoveProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedManager?.RemoveProps(ManagerPropNameTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Start_Click

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No selected device: Start uses NDI
                SelectedChannel?.Start((DevicesComboBox.SelectedItem as Device)?.Name);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Stop_Click

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedChannel?.Stop();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Info_Click

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedChannel?.UpdateInfo();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Frame_Click

        private void Frame_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedChannel?.GetFrame();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region ChannelGetProps_Click

        private async void ChannelGetProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var channel = SelectedChannel;
                if (channel != null) ChannelPropValueTextBox.Text = await channel.GetProps(ChannelPropNameTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region ChannelSetProps_Click

        private void ChannelSetProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedChannel?.SetProps(ChannelPropNameTextBox.Text, ChannelPropValueTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region ChannelRemoveProps_Click

        private void ChannelRemoveProps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedChannel?.RemoveProps(ChannelPropNameTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region WebGuestGet_Click

        private async void WebGuestGet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var channel = SelectedChannel;
                if (channel != null) WebGuestTextBox.Text = await channel.GetWebGuestSettings();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region WebGuestSet_Click

        private void WebGuestSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedChannel?.SetWebGuestSettings(WebGuestTextBox.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion
    }
}
