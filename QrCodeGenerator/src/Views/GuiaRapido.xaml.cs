/*
 * Code-behind for a XAML content page whose constructor builds the page's controls from its
 * markup.
 */
namespace QrCodeGenerator.Views;

public partial class GuiaRapido : ContentPage
{
	public GuiaRapido()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private void Assistente2_btnConfigurar_Clicked(object sender, EventArgs e)
    {
    }
}
