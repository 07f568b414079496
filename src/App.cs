using System.Windows;
namespace Orbit;
public partial class App : Application { protected override void OnStartup(StartupEventArgs e) { base.OnStartup(e); new MainWindow(null).Show(); } }
