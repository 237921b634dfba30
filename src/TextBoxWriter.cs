/*
 * Sends each WriteLine(string) call to a TextBox as a timestamped line, and can be called from any
 * thread.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;

namespace SocketIOSample
{
    public class TextBoxWriter : TextWriter
    {
        private readonly TextBox _textBox;

        public TextBoxWriter(TextBox textBox)
        {
            _textBox = textBox;
        }

        public override Encoding Encoding => Encoding.Unicode;

        public override void WriteLine(string value)
        {
            // InvokeAsync queues the append on the TextBox's thread without blocking the caller,
            // so socket threads that log do not wait on the UI.
            _textBox.Dispatcher.InvokeAsync(() =>
            {
                _textBox.AppendText($"[{DateTime.Now:HH:mm:ss}] {value}\n");
                _textBox.ScrollToEnd();
            });
        }
    }
}
