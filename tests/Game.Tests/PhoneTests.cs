using System.IO;
using System.Linq;
using IXMETEC.Module;
using IXMETEC.UI;
using UnityEngine;
using UnityStandIn;
using Veldador.Debugage;
using Veldador.Runner;
using Veldador.Settings;
using Xunit;

namespace Game.Tests
{
    /// <summary>The phone, its settings, the notifications and the HUD, from where a player reaches them.</summary>
    public class PhoneTests
    {
        [Fact]
        public void ThePhoneOpensFromTheMinimapAndItsButtonsLeadToTheirScreens()
        {
            using var run = GameRun.SignedIn();
            run.Do("click Téléphone");
            Assert.True(Phone.Instance.isShow);
            run.Do("click Paramètres");
            Assert.Contains("Résolution", run.Screen());
            run.Do("click Accueil");
            Assert.True(Phone.Instance.isHome);

            run.Do("click Bibliothèque");
            Assert.False(Phone.Instance.isShow);
            Assert.Contains("Fermer", run.Screen());
            string openLibrary = (string)run.Server.Table("log_type").First(t => (string)t["slug"] == "open_library")["id"];
            Assert.Contains(run.Server.Table("logs"), l => (string)l["log_type_id"] == openLibrary);
            run.Do("click Fermer");

            run.Do("click Téléphone");
            run.Do("click Tchat");
            run.Do("click Confirmer");
            Assert.Contains(Host.OpenedUrls, u => u.StartsWith("https://training-portal.example/"));
        }

        /// <summary>Resolution and window mode apply on Valider and, with mute, are kept for the next start.</summary>
        [Fact]
        public void SettingsApplyOnValidateAndAreKeptAfterARestart()
        {
            string prefs;
            using (var run = GameRun.SignedIn())
            {
                run.Do("click Téléphone");
                run.Do("click Paramètres");
                run.Do("choose Resolution 1280x720");
                run.Do("choose ScreenMode Fenêtré");
                Assert.Equal(1920, Screen.width);
                run.Do("click \"Couper le son\"");
                run.Do("click Valider");
                Assert.Equal(1280, Screen.width);
                Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                prefs = File.ReadAllText(Path.Combine(run.DataFolder, "PlayerPrefs.json"));
            }
            using var again = GameRun.Start((server, data) => File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), prefs));
            Assert.Equal(720, Screen.height);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.True(GameSettings.IsGameMuted);
            Assert.Equal(0f, AudioListener.volume);
        }

        /// <summary>
        /// Typing the secret code on the settings screen reveals the session mode; debug mode shows
        /// the debug panel and ends the course on close, and back to the course mode it starts again.
        /// </summary>
        [Fact]
        public void TheSecretCodeRevealsTheSessionModeThatShowsTheDebugPanel()
        {
            using var run = GameRun.SignedIn();
            run.Do("click Téléphone");
            run.Do("click Paramètres");
            Assert.DoesNotContain("Débogage", run.Screen());
            run.Do("key G A R D I E N S");
            Assert.Contains("Débogage", run.Screen());
            run.Do("choose SessionMode Débogage");
            run.Do("click Valider");
            run.Do("click Accueil");
            Assert.True(DebugageManager.IsOn);
            Assert.False(CourseRunner.IsRunning);
            run.Do("click Téléphone");
            run.Do("click Paramètres");
            run.Do("choose SessionMode Parcours");
            run.Do("click Valider");
            run.Do("click Accueil");
            Assert.False(DebugageManager.IsOn);
            Assert.True(CourseRunner.IsRunning);
        }

        [Fact]
        public void NotificationsAreCountedListedActedOnAndCleared()
        {
            using var run = GameRun.SignedIn();
            bool acted = false;
            NotificationManager.Instance.CreateNotification(Notification.NotificationType.MESSAGE, "Nouveau message", () => acted = true);
            NotificationManager.Instance.CreateNotification(Notification.NotificationType.PHOTO, "Photo à prendre");
            run.Host.Settle();
            Assert.Contains("button \"Notifications 2\"", run.Screen());
            run.Do("click Notifications");
            run.Do("click \"Nouveau message\"");
            Assert.True(acted);
            run.Do("click \"Tout effacer\"");
            Assert.DoesNotContain("Photo à prendre", run.Screen());
        }

        [Fact]
        public void TheBinderShowsItsTabsAndClosesThroughTheClasseurProposal()
        {
            using var run = GameRun.SignedIn();
            bool closed = false;
            int closes = 0;
            BinderManager.OnClose += () => closes++;
            BinderManager.Display(BinderManager.Tab.Revision, () => closed = true);
            run.Host.Settle();
            run.Do("click Méthodologie");
            run.Do("click \"Fermer le classeur\"");
            Assert.Contains("Classeur", run.Screen());
            run.Do("click Oui");
            Assert.True(closed);
            Assert.DoesNotContain("Méthodologie", run.Screen());
            BinderManager.Hide();
            Assert.Equal(1, closes);
        }

        /// <summary>
        /// A video message played while the phone is closed opens the phone on its screen, and
        /// each set of choices it then shows has its buttons, which lead on.
        /// </summary>
        [Fact]
        public void AVideoMessageOpensThePhoneAndEachSetOfChoicesShows()
        {
            using var run = GameRun.SignedIn();
            var visio = Phone.Instance.visioMessageScreen;
            visio.cyopPlayer.Play(new Veldador.Modele.VeldadorMedia { Path = "assets/videos/visio_sophie.mp4" }, null);
            run.Host.Frame();
            Assert.Equal(Phone.PhoneScreen.VISIO, Phone.Instance.currentScreen);
            visio.Show();
            string chosen = null;
            visio.Display(new[] { "Oui", "Non" }, new System.Action<VisioMessage>[] { v => chosen = "Oui", v => chosen = "Non" });
            run.Host.Frame();
            visio.Display(new[] { "Demain", "Ce soir" }, new System.Action<VisioMessage>[] { v => chosen = "Demain", v => chosen = "Ce soir" });
            run.Host.Frame();
            run.Do("click \"Ce soir\"");
            Assert.Equal("Ce soir", chosen);
        }

        /// <summary>A second minimap, as a scene loaded again brings, goes and leaves the first one counting the notifications.</summary>
        [Fact]
        public void ASecondMinimapLeavesTheFirstOneInPlace()
        {
            var host = Host.Boot(null, Path.Combine(Path.GetTempPath(), "veldador-hud"));
            Minimap.Initialize();
            Object.Instantiate(Resources.Load<GameObject>("UI/Minimap"));
            host.Frame();
            Minimap.Show();
            Minimap.UpdateNotifCount(2);
            Assert.Contains("Notifications 2", host.Screen());
        }
    }
}
