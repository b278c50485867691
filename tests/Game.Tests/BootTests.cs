/*
 * Boots the game and checks that its first screen is the sign-in form, with both inputs and both
 * buttons, and that the host recorded no error.
 */
using UnityStandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start: the first scene boots to the sign-in form.</summary>
    public class BootTests
    {
        [Fact]
        public void BootShowsTheSignInFormWithoutError()
        {
            using var run = GameRun.Start();
            // Screen() writes each control as its kind followed by its quoted label, so each check
            // below matches one control.
            string screen = run.Screen();
            Assert.Contains("Connexion", screen);
            Assert.Contains("input \"Email ou nom d'utilisateur\"", screen);
            Assert.Contains("input \"Mot de passe\"", screen);
            Assert.Contains("button \"Se connecter\"", screen);
            Assert.Contains("button \"Mot de passe oublié ?\"", screen);
            Assert.Empty(Host.Errors);
        }
    }
}
