using System.Windows;

namespace ValmeRia.App;

public partial class App : Application;
