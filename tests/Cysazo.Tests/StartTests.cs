namespace Cysazo.Tests;

public class StartTests : TestData
{
    [Fact]
    public void Probe_messagebox()
    {
        string seen = "";
        DialogResult r = DialogResult.None;
        Ui.WhileModal(() => r = MessageBox.Show("Bonjour le test", "Titre", MessageBoxButtons.YesNo),
            f => { seen = f.GetType().FullName + " | " + Ui.Text(f); Ui.Answer(f, DialogResult.Yes); });
        Assert.Equal(DialogResult.Yes, r);
        Assert.Contains("Bonjour le test", seen);
    }
}
