using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityStandIn;
using Veldador;
using Veldador.Player;
using Xunit;

namespace Game.Tests
{
    /// <summary>The account actions from the sign-in form, against the back end stand-in.</summary>
    public class AccountTests
    {

        [Fact]
        public void SignInRefusesAWrongPasswordThenShowsTheTermsAndStartsTheGame()
        {
            using var run = GameRun.Start();
            // Only the password is overridden here; the later SignIn call passes no arguments and
            // so uses GameRun's defaults for both fields.
            run.SignIn(password: "Mauvais1!mdp");
            Assert.Contains("Identifiants ou mot de passe incorrect", run.Screen());

            run.SignIn();
            string terms = run.Screen();
            Assert.Contains("Conditions générales d'utilisation", terms);
            // Besides the heading, the terms screen must show an item the dump prints as a page 2
            // image.
            Assert.Contains("(image: page 2)", terms);
            run.Do("click Accepter");

            Assert.Equal(PlaceManager.PlaceName.Outdoor, PlaceManager.CurrentPlace);
            Assert.True(Initializer.CacheDone);
            // Across the refused attempt and the accepted one, exactly one login record is kept.
            Assert.Single(run.Logs("login"));
            // Connexion is the sign-in form's title, as BootTests checks, so it must be gone once
            // the game has started.
            Assert.DoesNotContain("Connexion", run.Screen());
        }

        [Fact]
        public void SignInWithEmptyFieldsAsksForThem()
        {
            using var run = GameRun.Start();
            // Nothing is typed before the click: the empty fields alone must bring the message,
            // and no login record may be written.
            run.Do("click \"Se connecter\"");
            Assert.Contains("Tous les champs doivent être remplis", run.Screen());
            Assert.Empty(run.Logs("login"));
        }

        /// <summary>A token stored by an earlier sign-in: the game starts without the form; a stale one signs out.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AStoredTokenStartsTheGameAndAStaleOneSignsOut(bool valid)
        {
            using var run = GameRun.Start((server, data) =>
            {
                string token = valid ? GameRun.Token(server) : "jeton-perime";
                File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), new JObject
                {
                    ["token"] = token, ["user.id"] = "11111111-1111-4111-8111-000000000001",
                    ["user.email"] = "joueur@example.fr", ["user.name"] = "joueur", ["user.role"] = "user",
                }.ToString());
            });
            // The host waits and then settles before any check, so the start-up handling of the
            // stored token has finished.
            run.Host.Wait(1);
            run.Host.Settle();
            if (valid)
            {
                Assert.Equal(PlaceManager.PlaceName.Outdoor, PlaceManager.CurrentPlace);
                // In this branch valid is true, so the token must still be stored after the start.
                Assert.Equal(valid, PlayerPrefs.HasKey("token"));
            }
            else
            {
                Assert.Contains("button \"Se connecter\"", run.Screen());
                // A stale token must both bring the form back and be removed from PlayerPrefs.
                Assert.False(PlayerPrefs.HasKey("token"));
            }
        }

        /// <summary>The new password holds a backslash, which its JSON body has to escape.</summary>
        [Fact]
        public void AForgottenPasswordIsResetWithTheMailedCodeAndSignsIn()
        {
            using var run = GameRun.Start();
            run.Do("click \"Mot de passe oublié ?\"");
            // An unknown address is tried first and must be refused with the no-account message;
            // the known address then goes into the same field.
            run.Do("type Email inconnu@example.fr");
            run.Do("click \"Réinitialiser le mot de passe\"");
            Assert.Contains("Aucun compte ne correspond à cette adresse email", run.Screen());

            run.Do("type Email joueur@example.fr");
            run.Do("click \"Réinitialiser le mot de passe\"");
            string code = run.Server.CodeSentTo("joueur@example.fr");
            Assert.NotNull(code);
            run.Do("type \"Code temporaire\" " + code);
            // In the C# literal, \\ is a single backslash, so the typed password is the 13
            // characters Nouveau2!m\dp.
            run.Do("type \"Nouveau mot de passe\" Nouveau2!m\\dp");
            run.Do("type \"Confirmation du mot de passe\" Nouveau2!m\\dp");
            run.Do("click \"Changer le mot de passe\"");
            Assert.Contains("Le mot de passe a été modifié.", run.Screen());

            run.Do("click \"Retour à l'écran de connexion\"");
            // Signing in with that exact string only works if the backslash reached the server
            // intact through the JSON body.
            run.SignIn(password: "Nouveau2!m\\dp");
            Assert.Contains("Conditions générales d'utilisation", run.Screen());
        }

        [Fact]
        public void TheDemoFileShowsTheOneButtonFormThatSignsIn()
        {
            // The temporary root is unique per run. Its ProjectSettings, Resources, Scenes and
            // Prefabs are symbolic links to the real project, and only StreamingAssets is a real
            // folder, so Demo.txt can be added without writing into the project.
            string root = Path.Combine(Path.GetTempPath(), "veldador-demo-" + System.Guid.NewGuid().ToString("N"));
            string project = FindProject();
            Directory.CreateDirectory(Path.Combine(root, "Assets", "StreamingAssets"));
            Directory.CreateSymbolicLink(Path.Combine(root, "ProjectSettings"), Path.Combine(project, "ProjectSettings"));
            foreach (var dir in new[] { "Resources", "Scenes", "Prefabs" })
                Directory.CreateSymbolicLink(Path.Combine(root, "Assets", dir), Path.Combine(project, "Assets", dir));
            // Demo.txt holds a user name and a password on two lines.
            File.WriteAllText(Path.Combine(root, "Assets", "StreamingAssets", "Demo.txt"), "joueur\nMotdepasse1!");
            try
            {
                using var run = GameRun.Start(projectRoot: root);
                string form = run.Screen();
                Assert.Contains("Veldador Gardiens", form);
                // The demo form has no Se connecter button; its single Commencer button must lead
                // to the terms on its own.
                Assert.DoesNotContain("Se connecter", form);
                run.Do("click Commencer");
                Assert.Contains("Conditions générales d'utilisation", run.Screen());
            }
            finally { Directory.Delete(root, true); }
        }

        /// <summary>
        /// Walks up from the test binary's folder and returns the first folder that has a
        /// ProjectSettings child; it throws once the walk passes the root without finding one.
        /// </summary>
        static string FindProject()
        {
            for (var d = new DirectoryInfo(System.AppContext.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "ProjectSettings"))) return d.FullName;
            throw new DirectoryNotFoundException("project");
        }

        [Fact]
        public void TheSessionMenuSignsOutAndLogsIt()
        {
            using var run = GameRun.SignedIn();
            run.Do("click \"Se déconnecter\"");
            Assert.Contains("button \"Se connecter\"", run.Screen());
            Assert.False(PlayerPrefs.HasKey("token"));
            // Signing out through the menu must write exactly one logout record.
            Assert.Single(run.Logs("logout"));
        }

        [Fact]
        public void IdlenessPastTheTimeOutSignsOut()
        {
            using var run = GameRun.SignedIn();
            // Two hours back is used as a time past the idle time-out. All four activity times
            // (legs, eyes, last click and last phone audio) are set back together, so none of them
            // counts as recent.
            var past = System.DateTime.Now.AddHours(-2);
            PlayerLegs.LastMovementTime = VeldadorPlayerEyes.LastMovementTime = VeldadorPlayer.LastClicTime = past;
            IXMETEC.UI.PhoneMessage.LastAudioTime = past;
            // Settling runs frames, so the idle check sees the old times.
            run.Host.Settle();
            Assert.Contains("button \"Se connecter\"", run.Screen());
            Assert.False(PlayerPrefs.HasKey("token"));
        }

        [Fact]
        public void APlayerWithoutPromotionIsSignedOutWithTheReasonShownOnce()
        {
            using var run = GameRun.Start();
            // The sanspromo account signs in normally; the assertion after Accepter expects the
            // end-of-course message in place of the game.
            run.SignIn("sanspromo", "Motdepasse2!");
            run.Do("click Accepter");
            Assert.Contains("Vous avez terminé votre parcours.", run.Screen());
            // Going to the reset screen and back rebuilds the sign-in screen, and the reason must
            // not appear again.
            run.Do("click \"Mot de passe oublié ?\"");
            run.Do("click \"Retour à l'écran de connexion\"");
            Assert.DoesNotContain("Vous avez terminé votre parcours.", run.Screen());
        }

        [Fact]
        public void TheQuitButtonAsksThenQuits()
        {
            using var run = GameRun.Start();
            run.Do("click Quitter");
            Assert.Contains("Quitter le jeu", run.Screen());
            run.Do("click Non");
            // Quitting is the host's record of a quit request, so Non must leave it false and Oui
            // must set it.
            Assert.False(run.Host.Quitting);
            run.Do("click Quitter");
            run.Do("click Oui");
            Assert.True(run.Host.Quitting);
        }
    
        /// <summary>AuthManager's password rule: ten characters or more with a lower case, an upper case, a digit and one of its special characters.</summary>
        [Theory]
        [InlineData("Abcdefgh1!", true)]
        [InlineData("Abcdefg1!", false)]
        [InlineData("abcdefgh1!", false)]
        [InlineData("Abcdefghi!", false)]
        [InlineData("Abcdefghi1", false)]
        [InlineData("Abcdefghi1#", false)]
        public void ThePasswordRule(string password, bool valid)
        {
            // Each failing case drops one thing from the passing Abcdefgh1!: it has nine
            // characters, or no upper case, or no digit, or no special character. The last case
            // has everything but uses # as its special character and still fails, so # is not one
            // of the accepted characters.
            var auth = new GameObject("AuthManager").AddComponent<AuthManager>();
            // ValidPassword is a private instance method, so it is found by reflection and invoked
            // on a component added to a new GameObject. Invoke returns the bool boxed, and
            // Assert.Equal compares it with valid.
            var rule = typeof(AuthManager).GetMethod("ValidPassword", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Assert.Equal(valid, rule.Invoke(auth, new object[] { password }));
        }

        /// <summary>A Custom form sets its fields on the children it already has, and keeps them.</summary>
        [Fact]
        public void ACustomFormSetsItsFieldsOnItsOwnChildren()
        {
            var host = GameRun.Empty();
            // The spawned form already has a Title child with its own Text; a Custom form must
            // write into that child and not build a new one.
            var form = UnityStandIn.Host.Spawn("{\"name\":\"Form\",\"components\":{\"Canvas\":{},\"Form\":{\"Custom\":true},\"TabSelect\":{}},"
                + "\"children\":[{\"name\":\"Title\",\"components\":{\"LayoutElement\":{}},\"children\":[{\"name\":\"Text\",\"components\":{\"TextMeshProUGUI\":{}}}]}]}").GetComponent<IXMETEC.UI.Form>();
            form.SetForm(new[] { new IXMETEC.UI.Form.Field { type = IXMETEC.UI.Form.FieldType.Title, text = "Connexion" } });
            // One frame lets the form apply the field before the screen is read.
            host.Frame();
            Assert.Contains("Connexion", host.Screen());
        }
    }
}
