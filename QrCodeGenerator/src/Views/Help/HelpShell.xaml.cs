/*
 * Help navigation shell whose content is built from its XAML markup.
 */
using System.Runtime.CompilerServices;
namespace QrCodeGenerator.Views.Help
{
    public partial class HelpShell : Shell
    {
        public HelpShell()
        {
            InitializeComponent();
        }
    }
}
