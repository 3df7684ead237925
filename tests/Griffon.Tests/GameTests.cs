using System.Linq;
using Griffon;
using Xunit;

public class GameTests
{
    static bool TitleUp()
    {
        return d6.SetGui2D.OfType<LD26.MainMenu>().Any() && d6.Set2D.Any(o => o.image == "UIs/Titre" && o.visible && o.fullscreen);
    }

    [Fact]
    public void LD26OpensOnItsTitleScreen() => Ui.Run(() =>
    {
        Ui.Reset();
        LD26.GameBase game = new LD26.GameBase();
        for (int i = 0; i < 60 && !TitleUp(); i++)
            game.RunOneFrame();
        Assert.True(TitleUp());
        for (int i = 0; i < 10; i++)    // updated and drawn on the title
            game.RunOneFrame();
        Assert.True(TitleUp());
    });
}
