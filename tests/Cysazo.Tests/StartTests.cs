namespace Cysazo.Tests;

public class StartTests : TestData
{
    [Fact]
    public void AppPaths_follow_the_data_folder()
    {
        Assert.StartsWith(Root, Cysazo.Services.AppPaths.VaultDbPath);
    }
}
