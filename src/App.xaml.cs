using System.Windows;

namespace TorvoTec
{
    public partial class App : Application
    {
    }
}
