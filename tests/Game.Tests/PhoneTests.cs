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
using Rework = IXMETEC.Module.SmartPhoneRework;

namespace Game.Tests
{
    /// <summary>The phone, its settings, the notifications and the HUD, from where a player reaches them.</summary>
    public class PhoneTests
    {
        [Fact]
        public void ThePhoneOpensFromTheMinimapAndItsButtonsLeadToTheirScreens()
        {
            using var run = GameRun.SignedIn();
            // The Téléphone button opens the phone, and the Paramètres and Accueil steps check the
            // settings screen and the return to the home screen.
            run.Do("click Téléphone");
            Assert.True(Phone.Instance.isShow);
            run.Do("click Paramètres");
            Assert.Contains("Résolution", run.Screen());
            run.Do("click Accueil");
            Assert.True(Phone.Instance.isHome);

            // Opening the library hides the phone and shows a viewer with a Fermer button.
            run.Do("click Bibliothèque");
            Assert.False(Phone.Instance.isShow);
            Assert.Contains("Fermer", run.Screen());
            // Log rows refer to their type by id, so the open_library type's id is first looked up
            // by slug; the visit must have added a row with that id.
            string openLibrary = (string)run.Server.Table("log_type").First(t => (string)t["slug"] == "open_library")["id"];
            Assert.Contains(run.Server.Table("logs"), l => (string)l["log_type_id"] == openLibrary);
            run.Do("click Fermer");

            run.Do("click Téléphone");
            run.Do("click Tchat");
            // The chat asks for confirmation, and confirming must make the host record an opened
            // URL under the expected prefix.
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
                // Choosing only changes the form: until Valider is clicked, the width is still the
                // start-up 1920.
                run.Do("choose Resolution 1280x720");
                run.Do("choose ScreenMode Fenêtré");
                Assert.Equal(1920, Screen.width);
                run.Do("click \"Couper le son\"");
                run.Do("click Valider");
                // After Valider, the chosen resolution and window mode are in effect.
                Assert.Equal(1280, Screen.width);
                Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                // The prefs file is read while the first run is still open, then written into the
                // next run's data folder before that run starts, as a restart on the same machine
                // would find it.
                prefs = File.ReadAllText(Path.Combine(run.DataFolder, "PlayerPrefs.json"));
            }
            using var again = GameRun.Start((server, data) => File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), prefs));
            // The height 720 from the 1280x720 choice must be applied again at start.
            Assert.Equal(720, Screen.height);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.True(GameSettings.IsGameMuted);
            // Mute is kept as a setting and is also applied as a listener volume of 0.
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
            // The key command presses each letter in turn, and the spelled word must make the
            // Débogage option appear.
            run.Do("key G A R D I E N S");
            Assert.Contains("Débogage", run.Screen());
            run.Do("choose SessionMode Débogage");
            run.Do("click Valider");
            run.Do("click Accueil");
            // Debug mode only takes effect after Valider and leaving the settings with Accueil.
            Assert.True(DebugageManager.IsOn);
            Assert.False(CourseRunner.IsRunning);
            run.Do("click Téléphone");
            run.Do("click Paramètres");
            run.Do("choose SessionMode Parcours");
            run.Do("click Valider");
            run.Do("click Accueil");
            Assert.False(DebugageManager.IsOn);
            // Choosing Parcours the same way turns debug mode off and runs the course again.
            Assert.True(CourseRunner.IsRunning);
        }

        [Fact]
        public void NotificationsAreCountedListedActedOnAndCleared()
        {
            using var run = GameRun.SignedIn();
            bool acted = false;
            // The first notification carries a callback and the second has none; both must count
            // toward the badge.
            NotificationManager.Instance.CreateNotification(Notification.NotificationType.MESSAGE, "Nouveau message", () => acted = true);
            NotificationManager.Instance.CreateNotification(Notification.NotificationType.PHOTO, "Photo à prendre");
            run.Host.Settle();
            Assert.Contains("button \"Notifications 2\"", run.Screen());
            run.Do("click Notifications");
            // Clicking a listed notification runs its callback.
            run.Do("click \"Nouveau message\"");
            Assert.True(acted);
            run.Do("click \"Tout effacer\"");
            // Tout effacer removes the other notification from the list as well.
            Assert.DoesNotContain("Photo à prendre", run.Screen());
        }

        [Fact]
        public void TheBinderShowsItsTabsAndClosesThroughTheClasseurProposal()
        {
            using var run = GameRun.SignedIn();
            bool closed = false;
            int closes = 0;
            // Counting closes through the static event shows that the close through the proposal
            // and the later Hide together raise it once.
            BinderManager.OnClose += () => closes++;
            BinderManager.Display(BinderManager.Tab.Revision, () => closed = true);
            run.Host.Settle();
            run.Do("click Méthodologie");
            // This click does not close the binder: it shows a proposal titled Classeur, which
            // needs Oui.
            run.Do("click \"Fermer le classeur\"");
            Assert.Contains("Classeur", run.Screen());
            run.Do("click Oui");
            // Oui runs the callback given to Display and removes the tabs.
            Assert.True(closed);
            Assert.DoesNotContain("Méthodologie", run.Screen());
            BinderManager.Hide();
            Assert.Equal(1, closes);
        }

        /// <summary>
        /// A video message played while the phone is closed opens the phone on its screen, and
        /// each set of choices it then shows has its buttons, which lead on; choices shown while
        /// the message's screen is not on resume the message first.
        /// </summary>
        [Fact]
        public void AVideoMessageOpensThePhoneAndEachSetOfChoicesShows()
        {
            using var run = GameRun.SignedIn();
            var visio = Phone.Instance.visioMessageScreen;
            // The video is played through the visio screen's player while the phone is closed, and
            // one frame later the phone must be showing the VISIO screen.
            visio.cyopPlayer.Play(new Veldador.Modele.VeldadorMedia { Path = "assets/videos/visio_sophie.mp4" }, null);
            run.Host.Frame();
            Assert.Equal(Phone.PhoneScreen.VISIO, Phone.Instance.currentScreen);
            string chosen = null;
            // The Oui/Non set is shown and left unanswered. Show then brings the message screen
            // back, and a second set is displayed; only the second set's buttons are clicked.
            visio.Display(new[] { "Oui", "Non" }, new System.Action<VisioMessage>[] { v => chosen = "Oui", v => chosen = "Non" });
            run.Host.Frame();
            visio.Show();
            visio.Display(new[] { "Demain", "Ce soir" }, new System.Action<VisioMessage>[] { v => chosen = "Demain", v => chosen = "Ce soir" });
            run.Host.Frame();
            run.Do("click \"Ce soir\"");
            Assert.Equal("Ce soir", chosen);
        }

        /// <summary>A second minimap, as a scene loaded again brings, goes and leaves the first one counting the notifications.</summary>
        [Fact]
        public void ASecondMinimapLeavesTheFirstOneInPlace()
        {
            // With no scene loaded, the minimap is set up by hand, and a second Minimap prefab is
            // then instantiated as a reloaded scene would bring one.
            var host = GameRun.Empty();
            Minimap.Initialize();
            Object.Instantiate(Resources.Load<GameObject>("UI/Minimap"));
            host.Frame();
            Minimap.Show();
            Minimap.UpdateNotifCount(2);
            // The notification count must still reach the screen through the first minimap.
            Assert.Contains("Notifications 2", host.Screen());
        }

        /// <summary>
        /// The second phone: the home screen lists the apps that wake, pages past six icons and
        /// turns pages with its arrows; screens show and hide; a ring whose callback rings again
        /// waits for the next press.
        /// </summary>
        [Fact]
        public void TheReworkedPhoneListsItsAppsPagesShowsScreensAndRings()
        {
            var host = GameRun.Empty();
            // Builds the JSON for a named object with an Image and a Button, plus an Animator only
            // for BlueHomeButton, and takes the child objects' JSON as an optional argument.
            string button(string name, string children = "") => "{\"name\":\"" + name + "\",\"components\":{\"Image\":{},\"Button\":{}" + (name == "BlueHomeButton" ? ",\"Animator\":{}" : "") + "},\"children\":[" + children + "]}";
            // Home is given a size of 400 by 800, and the page-turn check below expects Pages to
            // move by exactly that width.
            var phone = Host.Spawn("{\"name\":\"Phone\",\"components\":{\"Animator\":{},\"PhoneRework\":{}},\"children\":["
                + button("Outside") + "," + button("BlueHomeButton") + ",{\"name\":\"SmartPhone\",\"children\":[{\"name\":\"Bottom\",\"children\":[" + button("HomeButton") + "]}]},"
                + "{\"name\":\"Home\",\"components\":{\"RectTransform\":{\"sizeDelta\":[400,800]},\"Animator\":{},\"HomeScreen\":{}},\"children\":["
                + "{\"name\":\"Pages\",\"components\":{\"RectTransform\":{}},\"children\":[{\"name\":\"Page\",\"children\":[" + button("App", "{\"name\":\"Icon\",\"components\":{\"Image\":{}}},{\"name\":\"Text\",\"components\":{\"TextMeshProUGUI\":{}}}") + "]}]},"
                + "{\"name\":\"Arrows\",\"children\":[" + button("Left") + "," + button("Right") + "]}]},"
                + "{\"name\":\"Default\",\"components\":{\"Animator\":{},\"DefaultScreen\":{}}},"
                + "{\"name\":\"Library\",\"components\":{\"Animator\":{},\"IXMETEC.Module.SmartPhoneRework.Library\":{\"Title\":\"Bibliothèque\"}},\"children\":[{\"name\":\"Rotation\",\"children\":["
                + "{\"name\":\"SearchBar\",\"children\":[" + button("VideoFilter") + "," + button("DocumentFilter") + ",{\"name\":\"TextField\",\"children\":[{\"name\":\"Text\",\"components\":{\"TMP_InputField\":{}}}]}]},"
                + "{\"name\":\"List\",\"children\":[{\"name\":\"Viewport\",\"children\":[{\"name\":\"Content\"}]}]}]}]}]}");
            host.Frame();
            var pages = phone.transform.Find("Home/Pages");
            // After one frame, the second entry of the first page must carry the Library's Title,
            // so the Library screen has listed itself as an app.
            Assert.Equal("Bibliothèque", pages.GetChild(0).GetChild(1).Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text);
            // With the library already listed, six more apps are more than one page holds.
            for (int i = 0; i < 6; i++) Rework.HomeScreen.AddApp(typeof(Rework.DefaultScreen), null, Color.white, "App " + i);
            Assert.Equal(2, pages.childCount);
            Assert.Equal(2, pages.GetChild(1).childCount);
            // The arrow's onClick is invoked directly, with no pointer event.
            phone.transform.Find("Home/Arrows/Right").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(400, pages.GetComponent<RectTransform>().anchoredPosition.x);

            Rework.PhoneRework.ShowScreen(typeof(Rework.Library));
            // ShowScreen marks the target screen by setting its Animator's Shown bool.
            Assert.True(phone.transform.Find("Library").GetComponent<Animator>().GetBool("Shown"));
            var videoFilter = phone.transform.Find("Library/Rotation/SearchBar/VideoFilter");
            videoFilter.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.EndsWith("VideoIcon_Unselected", videoFilter.GetComponent<UnityEngine.UI.Image>().sprite.name);
            Rework.PhoneRework.ShowScreen(typeof(Rework.DefaultScreen));
            // Showing another screen must clear Shown on the screen shown before it.
            Assert.False(phone.transform.Find("Library").GetComponent<Animator>().GetBool("Shown"));
            Assert.True(phone.transform.Find("Default").GetComponent<Animator>().GetBool("Shown"));

            int rings = 0;
            // The callback rings again from inside itself, and its assert fails if it runs a
            // second time, so the nested Ring must wait for another press.
            void ring() { Assert.Equal(1, ++rings); Rework.PhoneRework.Ring(ring); }
            Rework.PhoneRework.Ring(ring);
            var blue = phone.transform.Find("BlueHomeButton");
            // One press must run the callback once, leave the Ring bool set by the nested ring,
            // and put the phone on its home screen.
            blue.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(1, rings);
            Assert.True(blue.GetComponent<Animator>().GetBool("Ring"));
            Assert.True(Rework.PhoneRework.IsHome);
        }
    }
}
