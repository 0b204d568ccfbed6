/*
 * Checks every bottom-tab button on the main pages. For each button and target pair the start page
 * is opened afresh, the button is clicked, and the current page must be the target.
 */
using Xunit;
using static Game;

public class TabTests
{
    [Theory]
    [InlineData("Message", "homeButton:HomeGround cartButton:Cart accountButton:Mine")]
    [InlineData("Cart", "homeButton:HomeGround messageButton:Message accountButton:Mine")]
    [InlineData("Favorite", "homeButton:HomeGround messageButton:Message accountButton:Mine")]
    [InlineData("HomeMine", "groundTabButton:HomeGround messageButton:Message cartButton:Cart accountButton:Mine")]
    [InlineData("Mine", "homeButton:HomeGround messageButton:Message cartButton:Cart")]
    public void EachTabButtonOpensItsPage(string start, string tabs)
    {
        // Each entry has the form "button:page", and a page lists only its tabs to other pages.
        foreach (var tab in tabs.Split(' ').Select(t => t.Split(':')))
        {
            Start(start);
            Click(start + "/" + tab[0]);
            Assert.Equal(tab[1], Page());
        }
    }
}
