// Temporary: proves that dotnet test runs net48 xunit tests under Mono and that a WinForms form shows under xvfb-run.
using System.Windows.Forms;
using Xunit;

public class Smoke
{
    [Fact]
    public void FormShows()
    {
        using (var f = new Form { Text = "smoke" })
        {
            f.Show();
            Application.DoEvents();
            Assert.True(f.Visible);
            Assert.Equal("RUISDK_5_4_1", typeof(RUISDK_5_4_1.RUINameValuePair).Assembly.GetName().Name);
        }
    }
}
