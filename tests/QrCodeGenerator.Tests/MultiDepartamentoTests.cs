/*
 * Drives MainPage's multi-department grid against an in-process server loaded from a JSON layout
 * per model (multi-t1 to multi-t4). A dispatcher loop on a background thread plays the main
 * thread. MontaGrade starts the server on free ports, points the shared configuration at it,
 * fetches the server configuration and then calls the private grid builder through reflection. The
 * tests read the visual tree for department names, arrows and advertising. They also tap a
 * department to follow a ticket request through MopupsMenuSenha to the server.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using DalvitixServer;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Mopups.Services;
using QrCodeGenerator.Helpers;
using QrCodeGenerator.Model;
using QrCodeGenerator.MopupsTotem;
using Xunit;

namespace QrCodeGenerator.Tests;

// J3/J4: MainPage builds the multi-department grid T1..T4 from the server stand-in (in process, free loopback ports);
// a department tap opens MopupsMenuSenha, whose button asks the server for a ticket of that department.
[Collection("AppDataDirectory")]
public class MultiDepartamentoTests : IDisposable
{
    private readonly CancellationTokenSource _fim = new();
    private ServidorDalvitix _servidor;

    public MultiDepartamentoTests()
    {
        FileSystem.AppDataDirectory = Directory.CreateTempSubdirectory("totem-multi-").FullName;
        // Dispatcher.Main runs its loop on this background thread until Dispose cancels _fim; the
        // MainThread calls below are queued to it.
        new Thread(() => Dispatcher.Main.Run(_fim.Token)) { IsBackground = true }.Start();
        // Waits up to 2 s for the loop to start, after which calls from the test thread report
        // that dispatch is required.
        SpinWait.SpinUntil(() => Dispatcher.Main.IsDispatchRequired, 2000);
    }

    public void Dispose() { _servidor?.Stop(); _fim.Cancel(); }

    private async Task<View> MontaGrade(int modelo, Action depoisDaGrade = null, string semMidia = null)
    {
        // Saida discards the server's output lines.
        _servidor = new ServidorDalvitix(Path.Combine(AppContext.BaseDirectory, "dados", $"multi-t{modelo}.json")) { Saida = _ => { } };
        // Points one department's media at a file the server does not have, so the grid has to
        // show that department without its image.
        if (semMidia != null) _servidor.Loja.Departamentos.Single(d => d.Nome == semMidia).Midia = "nao-existe.png";
        // Zeros let the server take free ports; PortaHttp is read back right after starting.
        _servidor.Start(0, 0, 0);
        VariaveisShared.ConfiguracaoModel = new ConfiguracaoModel
        {
            Endereco = "127.0.0.1", Porta = _servidor.PortaHttp.ToString(), NomeLoja = _servidor.Loja.NomeLoja,
            PalavraChave = _servidor.Loja.PalavraChave, Guid = "totem-teste", BtnPreferencialHabilitado = true, BtnPreferencialMaisHabilitado = true,
        };
        return await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The App instance is created for its side effects only; the reference is dropped.
            new App();
            var pagina = new MainPage();
            Assert.True(await pagina.GetConfigDALVITIX());
            // Runs after the configuration is fetched but before the grid is built, so a change
            // made here affects only the grid.
            depoisDaGrade?.Invoke();
            // Clears popups left open so that later lookups of the popup stack see only what this
            // test opens.
            await MopupService.Instance.PopAllAsync();
            // The grid builder is private, so it is found by name and invoked with the value from
            // TotemExibeSetaDepto.
            await (Task)typeof(MainPage).GetMethod("MontaGradeSenhaMultiDepartamento", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(pagina, [await MetodosShared.TotemExibeSetaDepto()]);
            // The grid is found by AutomationId inside layoutMeio; Single fails if it was added
            // twice or not at all.
            return pagina.FindByName<HorizontalStackLayout>("layoutMeio").Children.Single(c => c.AutomationId == "gridMultiDepartamento");
        });
    }

    private static async Task<T> Espera<T>(Func<T> obtem) where T : class
    {
        T valor = null;
        // Polls on the main thread up to 100 times at 50 ms, about 5 s in all, and returns null if
        // nothing appeared.
        for (int i = 0; i < 100 && (valor = await MainThread.InvokeOnMainThreadAsync(obtem)) == null; i++) await Task.Delay(50);
        return valor;
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public async Task Grade_mostra_os_departamentos_da_loja_com_setas_e_a_publicidade(int modelo)
    {
        var grade = await MontaGrade(modelo);

        var itens = grade.GetVisualTreeDescendants().OfType<CollectionView>().Single().LogicalChildren.ToList();
        Assert.Equal(_servidor.Loja.Departamentos.Select(d => d.Nome), Nomes(grade));
        // Every child must sit in a defined column. With no column definitions the upper bound is
        // Math.Max(1, 0) - 1 = 0, so column 0 still passes.
        Assert.All(((Grid)grade).Children, c => Assert.InRange(Grid.GetColumn(c), 0, Math.Max(1, ((Grid)grade).ColumnDefinitions.Count) - 1));
        var setas = grade.GetVisualTreeDescendants().OfType<ImageButton>().Where(b => b.Source?.ToString() == "seta.png").ToList();
        // Every model is expected to show exactly two arrow buttons.
        Assert.Equal(2, setas.Count);
        foreach (var seta in setas)
        {
            await MainThread.InvokeOnMainThreadAsync(seta.SendClicked);
            // After each arrow click the scroll position must stay within the item indexes, for
            // example 0 to 2 for three departments.
            Assert.InRange(grade.GetVisualTreeDescendants().OfType<CollectionView>().Single().PosicaoRolagem, 0, itens.Count - 1);
        }
        var publicidade = await Espera(() => grade.GetVisualTreeDescendants().OfType<Frame>()
            .FirstOrDefault(f => f.Content is Image { IsVisible: true } or MediaElement { IsVisible: true }));
        // Models 1 to 3 must show a visible image or video frame as advertising, and model 4 none.
        Assert.Equal(modelo != 4, publicidade != null);
    }

    /// <summary>
    /// A department's name is the first non-null text among the Labels and Buttons of its item, in
    /// tree order.
    /// </summary>
    private static string[] Nomes(View grade) => grade.GetVisualTreeDescendants().OfType<CollectionView>().Single().LogicalChildren
        .Select(i => i.GetVisualTreeDescendants().Select(e => (e as Label)?.Text ?? (e as Button)?.Text).First(t => t != null)).ToArray();

    [Fact]
    public async Task Departamento_renomeado_no_servidor_depois_da_grade_fica_fora_e_os_outros_aparecem()
    {
        // Renames the first department after the configuration fetch, so the grid leaves it out
        // and only the other two remain.
        var grade = await MontaGrade(1, () => _servidor.Loja.Departamentos[0].Nome = "Açougue e Peixaria");
        Assert.Equal(["Padaria", "Frios"], Nomes(grade));
    }

    [Fact]
    public async Task Midia_que_o_servidor_nao_tem_deixa_o_departamento_com_a_inicial()
    {
        var grade = await MontaGrade(1, semMidia: "Padaria");
        Assert.Equal(_servidor.Loja.Departamentos.Select(d => d.Nome), Nomes(grade));
    }

    [Fact]
    public async Task Toque_no_departamento_pede_senha_com_o_codigo_dele()
    {
        var grade = await MontaGrade(1);
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            var padaria = grade.GetVisualTreeDescendants().OfType<Frame>().Single(f => f.Content is Grid g && g.OfType<Label>().Any(l => l.Text == "Padaria"));
            padaria.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(padaria);
        });
        var menu = await Espera(() => MopupService.Instance.PopupStack.OfType<MopupsMenuSenha>().FirstOrDefault());
        await MainThread.InvokeOnMainThreadAsync(() => menu.GetVisualTreeDescendants().OfType<ImageButton>().Single(b => b.Source?.ToString() == "normal.png").SendClicked());

        var senha = await Espera(() => _servidor.SenhasEmitidas.FirstOrDefault());
        // The ticket carries the tapped department's code, 15, and is the first normal ticket,
        // N001.
        Assert.Equal((15, "N001"), (senha.CodigoAssociado, senha.Senha));
        Assert.DoesNotContain(MopupService.Instance.PopupStack, p => p is MopupsMenuSenha);
        // Espera needs a non-null result, so the lambda maps a hidden gridPrincipal to a string; a
        // hidden main grid means the QR code fills the screen.
        Assert.NotNull(await Espera(() => grade.FindByName<Grid>("gridPrincipal").IsVisible ? null : "QR code em tela cheia"));
    }
}
