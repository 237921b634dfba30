namespace SocketIOSample {
    public class App : System.Windows.Application {
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.3.0")]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("Windows/MainWindow.xaml", System.UriKind.Relative);
        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.3.0")]
        public static void Main() {
            SocketIOSample.App app = new SocketIOSample.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
