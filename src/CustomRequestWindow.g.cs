using System;
using System.Windows;
using System.Windows.Controls;

namespace SocketIOSample
{
    public partial class CustomRequestWindow : Window
    {
        private readonly Client _client;

        public CustomRequestWindow(Client client)
        {
            InitializeComponent();

            _client = client;
            DataTextBox.Text = "{\n\t\"type\": \"command\",\n\t\"to\": \"\",\n\t\"command\": {\n\t\t\"command\": \"\",\n\t}\n}";
        }

        /*
         * GUI callback functions
         * 
         *      Send_Click
         *      Close_Click
         * 
         * */

        #region Send_Click

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var name = NameTextBox.Text;
                var data = System.Text.Json.JsonDocument.Parse(DataTextBox.Text, new System.Text.Json.JsonDocumentOptions
                {
                    AllowTrailingCommas = true
                });

                _client.Emit(name, data, (response) =>
                {
                    Console.WriteLine($"<-- response: {response}");
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"exception: {ex.Message}");
            }
        }
        #endregion

        #region Close_Click

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
        #endregion
    }
}
