using System.Windows;

namespace ZalbeNor
{
    public partial class App : Application
    {
    }
}
