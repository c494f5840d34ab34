// Stand-in for the maker's WPF UI framework: StyleWindow is a plain Window.
using System.Windows;

namespace hpUIFramework
{
    public class StyleWindow : Window
    {
    }
}
