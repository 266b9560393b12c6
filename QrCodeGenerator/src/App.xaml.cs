/*
 * Wraps the first page in a NavigationPage so that later pages can be pushed on top of it.
 */
namespace QrCodeGenerator;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        MainPage = new NavigationPage(new MainPage());
    }
}
