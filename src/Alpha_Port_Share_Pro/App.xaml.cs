using System.Windows;

namespace AlphaPortSharePro
{
    public partial class App : Application
    {
    }
}
