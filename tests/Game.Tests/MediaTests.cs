using System;
using System.IO;
using System.Linq;
using IXMETEC.Audio;
using IXMETEC.Media;
using UnityEngine;
using UnityStandIn;
using Veldador;
using Veldador.Media;
using Veldador.Modele;
using Veldador.Player;
using Veldador.Runner;
using Veldador.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The library, the document reader and the teaching video, from where a player opens them.</summary>
    public class MediaTests
    {
        const string Procedure = "dddddddd-dddd-4ddd-8ddd-000000000001", Plan = "dddddddd-dddd-4ddd-8ddd-000000000002", Video = "dddddddd-dddd-4ddd-8ddd-000000000003";

        static void OpenLibrary(GameRun run)
        {
            run.Do("click Téléphone");
            run.Do("click Bibliothèque");
        }

        /// <summary>
        /// The library lists what the player opened: the video filter and the search narrow it, and
        /// documents download one by one or as a selection into the Downloads folder.
        /// </summary>
        [Fact]
        public void TheLibraryFiltersSearchesAndDownloads()
        {
            using var run = GameRun.SignedIn();
            string home = Environment.GetEnvironmentVariable("HOME"), downloads = Path.Combine(run.DataFolder, "Downloads");
            Directory.CreateDirectory(downloads);
            Environment.SetEnvironmentVariable("HOME", run.DataFolder);
            try
            {
                OpenLibrary(run);
                Assert.Contains("Le métier de gardien", run.Screen());
                run.Do("click Vidéos");
                string documents = run.Screen();
                Assert.DoesNotContain("Le métier de gardien", documents);
                Assert.Contains("Plan du local technique", documents);
                run.Do("click Vidéos");
                run.Do("type Rechercher proc");
                string found = run.Screen();
                Assert.Contains("Procédure de relevé des compteurs", found);
                Assert.DoesNotContain("Plan du local technique", found);
                Assert.DoesNotContain("Le métier de gardien", found);
                run.Do("type Rechercher \"\"");

                // The plan selected, the procedure downloaded alone, then the selection.
                run.Do("click " + GameRun.Items(run.Screen(), "Sélectionner")[0]);
                run.Do("click " + GameRun.Items(run.Screen(), "\"Télécharger\"")[0]);
                Assert.True(File.Exists(Path.Combine(downloads, "procedure_releve_compteurs.pdf")));
                Assert.False(File.Exists(Path.Combine(downloads, "plan_local_technique.png")));
                run.Do("click \"Télécharger 1 fiche(s)\"");
                Assert.True(File.Exists(Path.Combine(downloads, "plan_local_technique.png")));
            }
            finally { Environment.SetEnvironmentVariable("HOME", home); }
        }

        /// <summary>A game's two documents: tabs that switch with the header, a "pdf" log for each, Escape closes; a set that skips a media without id switches to the next one and logs none for it.</summary>
        [Fact]
        public void ADocumentSetSwitchesTabsLogsAndClosesOnEscape()
        {
            using var run = GameRun.SignedIn();
            GameRunner.Run("eeeeeeee-eeee-4eee-8eee-000000000006", null);
            run.Host.Settle();
            int seeded = run.Logs("pdf").Length;
            run.Do("click Documents");
            string first = run.Screen();
            Assert.Contains("Procédure de relevé des compteurs", first);
            Assert.Contains("(image: page 3)", first);
            run.Do("click \"Document 02\"");
            string second = run.Screen();
            Assert.Contains("Plan du local technique", second);
            Assert.DoesNotContain("(image: page 3)", second);
            var logged = run.Logs("pdf").Skip(seeded).Select(l => (string)l["data_key"]).ToArray();
            Assert.Contains(Procedure, logged);
            Assert.Contains(Plan, logged);
            run.Do("key Escape");
            Assert.DoesNotContain("Document 02", run.Screen());

            Veldador.Modele.VeldadorMedia media(string id, string path, string slug) => new Veldador.Modele.VeldadorMedia
                { id = id, Title = id, Path = path, mediaType = new Veldador.Modele.VeldadorMedia.MediaType { Slug = slug } };
            IXMETEC.Module.DocumentReader.DisplayMultiple(new[] { media(Procedure, "assets/documents/procedure_releve_compteurs.pdf", "file_pdf"),
                media(" ", "", "file_pdf"), media(Plan, "assets/images/plan_local_technique.png", "file_image") }, true, null);
            run.Host.Settle();
            run.Do("click \"Document 02\"");
            Assert.Contains("plan_local_technique.png)", run.Screen());
            Assert.All(run.Logs("pdf"), l => Assert.NotEqual(UnityEngine.PlayerPrefs.GetString("user.id"), (string)l["data_key"]));
        }

        /// <summary>
        /// With subtitles on, the video shows the SRT line of its time, held while paused; closing
        /// it logs its end after its start. A command lets the game settle for seconds while the
        /// video plays on, so the clicks that start it run the frames up to a time of the video, and
        /// the lines of the pauses are read once the screen has settled.
        /// </summary>
        [Fact]
        public void AVideoPlaysWithItsSubtitlesAndLogsItsStartAndEnd()
        {
            using var run = GameRun.SignedIn();
            float settleTimeout = run.Host.SettleTimeout;
            void PlayUntil(string click, double seconds)
            {
                run.Host.SettleTimeout = 0;
                run.Do("click " + click);
                run.Host.SettleTimeout = settleTimeout;
                for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end
                     && VideoPedagogique.Instance.GetComponentInChildren<UnityEngine.Video.VideoPlayer>().time < seconds; ) run.Host.Frame();
            }
            run.Do("click Téléphone");
            run.Do("click Paramètres");
            run.Do("click Sous-titres");
            run.Do("click Valider");
            run.Do("click Bibliothèque");
            PlayUntil("\"Le métier de gardien\"", 1);
            Assert.Contains("Bienvenue dans le métier", run.Host.Screen());
            run.Do("click \"Lecture / Pause\"");
            run.Do("wait 3");
            Assert.Contains("Bienvenue dans le métier", run.Screen());
            PlayUntil("\"Lecture / Pause\"", 8.5);
            run.Do("click \"Lecture / Pause\"");
            Assert.Contains("Votre journée commence à la loge.", run.Screen());
            run.Do("click \"Fermer la vidéo\"");
            Assert.Equal(2, run.Logs("video_start").Count(l => (string)l["data_key"] == Video));
            Assert.Equal(Video, (string)run.Logs("video_end").Single()["data_key"]);
        }

        /// <summary>SRT cues keep their times and two text lines; a file cut after a number or a time line ends the list.</summary>
        [Theory]
        [InlineData("\n\n3")]
        [InlineData("\n\n3\n00:00:06,000 --> 00:00:07,000")]
        public void SrtCuesAreReadUpToACutEnd(string cut)
        {
            var srt = Veldador.Modele.SrtData.Parse("1\n00:00:01,500 --> 00:00:03,000\nPremière ligne\nSeconde ligne\n\n2\n00:00:04,000 --> 00:00:05,250\nSuite" + cut);
            Assert.Equal(new[] { "Première ligne\nSeconde ligne", "Suite" }, srt.Entries.Select(e => e.Text));
            Assert.Equal(5.25, srt.Entries[1].EndTime.TotalSeconds);
        }

        /// <summary>A sound plays at the volume asked for, as the scenes' proxy asks for 0.3.</summary>
        [Fact]
        public void ASoundPlaysAtTheVolumeAskedFor()
        {
            GameRun.Empty();
            SoundManager.EnableSounds();
            Assert.Equal(0.3f, SoundManager.PlaySound("NOTIF", 0.3f).volume, 3);
        }

        /// <summary>
        /// Players kept by id: a video player with a taken id goes and leaves the first one; a voice
        /// player replaced by a newer one leaves the newer one when it goes.
        /// </summary>
        [Fact]
        public void APlayerThatGoesLeavesTheOneKeptUnderItsId()
        {
            var host = GameRun.Empty();
            var video = Host.Spawn("{\"name\":\"Tv\",\"components\":{\"CYOPPlayer\":{\"id\":\"Tv\"}}}").GetComponent<CYOPPlayer>();
            Host.Spawn("{\"name\":\"Tv2\",\"components\":{\"CYOPPlayer\":{\"id\":\"Tv\"}}}");
            var older = Host.Spawn("{\"name\":\"Karim\",\"components\":{\"AudioSource\":{},\"AudioPlayer\":{\"ID\":\"Karim\"}}}");
            var newer = Host.Spawn("{\"name\":\"Karim2\",\"components\":{\"AudioSource\":{},\"AudioPlayer\":{\"ID\":\"Karim\"}}}");
            UnityEngine.Object.Destroy(older);
            host.Frame();
            Assert.Same(video, CYOPPlayer.GetCYOP("Tv"));
            Assert.Same(newer.GetComponent<AudioSource>(), AudioPlayer.GetPlayer("Karim"));
        }

        /// <summary>
        /// A teaching video closed while it prepares stays stopped, and shown again it plays; a
        /// screen cast shown after it takes clicks.
        /// </summary>
        [Fact]
        public void AVideoClosedWhilePreparingStaysStoppedAndAScreenCastTakesClicks()
        {
            using var run = GameRun.Start();
            Host.Spawn("{\"name\":\"Subtitle\",\"prefab\":\"Prefabs/Subtitle\"}");
            var video = Host.Spawn("{\"name\":\"Video\",\"prefab\":\"Prefabs/VideoPedagogique\"}").GetComponent<VideoPedagogique>();
            var close = video.transform.Find("Windowed/Close").GetComponent<UnityEngine.UI.Button>();
            var media = new VeldadorMedia { id = Video, Title = "Le métier de gardien", Path = "assets/videos/metier_gardien.mp4" };
            video.Show(media);
            close.onClick.Invoke();
            run.Host.Wait(1);
            Assert.False(VideoPedagogique.IsPlaying);
            video.Show(media);
            close.onClick.Invoke();
            video.Show(media);
            run.Host.Wait(1);
            Assert.True(VideoPedagogique.IsPlaying);

            close.onClick.Invoke();
            VideoPedagogique.ShowScreenCast(Path.Combine(Veldador.Server.BackEnd.SeedFolder(), "storage", "assets", "videos", "metier_gardien.mp4"));
            run.Host.Wait(1);
            var panel = video.GetComponent<CanvasGroup>();
            Assert.True(panel.interactable && panel.blocksRaycasts);
        }

        /// <summary>Subtitles without a fixed length hide between two lines, show the next one, and stop once hidden.</summary>
        [Fact]
        public void SubtitlesHideBetweenTheirLinesAndStopOnceHidden()
        {
            var host = GameRun.Empty();
            var overlay = Host.Spawn("{\"name\":\"Subtitle\",\"prefab\":\"Prefabs/Subtitle\"}").GetComponent<CanvasGroup>();
            Veldador.Settings.GameSettings.AreSubtitlesEnabled = true;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Subtitle.Display("1\n00:00:00,000 --> 00:00:00,400\nUn\n\n2\n00:00:01,200 --> 00:00:09,000\nDeux\n", () => (float)clock.Elapsed.TotalSeconds);
            host.Wait(0.8f);
            Assert.Equal(0, overlay.alpha);
            host.Wait(1);
            Assert.Equal(1, overlay.alpha);
            Assert.Equal("Deux", overlay.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Subtitle.Hide();
            host.Wait(0.3f);
            Assert.Equal(0, overlay.alpha);
        }

        /// <summary>
        /// An integrated video range frees the player when it ends: one past the clip's end once the
        /// clip stops, and one shorter than the walk to its frame once the player arrives.
        /// </summary>
        [Fact]
        public void AnIntegratedVideoRangeFreesThePlayerWhenItEnds()
        {
            var host = GameRun.Empty();
            // A clip without a header plays for one second.
            string clip = Path.Combine(Path.GetTempPath(), "veldador-clip-" + Guid.NewGuid().ToString("N") + ".mp4");
            File.WriteAllText(clip, "clip");
            Host.Spawn("{\"name\":\"Player\",\"prefab\":\"Prefabs/Player\"}");
            Host.Spawn("{\"name\":\"Video\",\"prefab\":\"Prefabs/VeldadorVideoPlayer\"}");
            Host.Spawn(@"[{""name"":""Near"",""components"":{""VideoFrame"":{""FrameID"":""Near"",""m_PlayerPosition"":""Near/At""}},""children"":[{""name"":""At""}]},
                {""name"":""Far"",""components"":{""VideoFrame"":{""FrameID"":""Far"",""m_PlayerPosition"":""Far/At""}},""children"":[{""name"":""At"",""components"":{""Transform"":{""position"":[8,0,0]}}}]}]");
            var player = VeldadorPlayer.Instance;
            bool ended = false;
            VeldadorVideoPlayer.IntegratedVideoPlayer.Play(clip, 0, 5000, "Near").Then(() => ended = true);
            host.Wait(0.5f);
            Assert.True(player.FreezeMovement);
            host.Wait(1.5f);
            Assert.True(ended);
            Assert.False(player.FreezeMovement);

            VeldadorVideoPlayer.IntegratedVideoPlayer.Play(clip, 0, 200, "Far");
            host.Wait(3);
            Assert.False(player.FreezeMovement);
            File.Delete(clip);
        }
    }
}
