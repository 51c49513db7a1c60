/*
 * Checks that the game opens on the title menu and that tapping the options spot swaps the title
 * buttons for the social buttons.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void GameStartsOnTheTitleMenuAndOptionsShowsTheSocialButtons()
	{
		GameDriver game = new GameDriver();
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);
		Assert.True(game.Shows("btnNewGame"));
		Assert.False(game.Shows("btnFB"));

		game.Tap(362, 98);
		game.Wait(1);
		Assert.True(game.Shows("btnFB"));
		Assert.True(game.Shows("btnTW"));
		Assert.False(game.Shows("btnNewGame"));
	}
}
