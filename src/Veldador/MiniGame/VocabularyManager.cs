/*
 * Runs a labelling game in which one word per question is dragged onto a zone placed over a
 * background image. Display only instantiates the prefab and hands over the data. The Start
 * coroutine waits until questions exist, builds shuffled words and positioned zones, pairs them by
 * normalized question text, and moves through the phases: an optional timed Memorization, a
 * PrePlaying prompt, a timed Playing phase and End. Phases change from the Timer's end callback or
 * the prompt button. The static Vocabulary_DragNDropController resolves drops and marks zones
 * correct; Score counts those zones live, and the game succeeds only when every zone holds its
 * word.
 */
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using UnityEngine.UI;
using System.Collections;

using IXMETEC.UI;
using IXMETEC.Tools;
using IXMETEC.Services;
using IXMETEC.UI.Toaster;
using System;
using Veldador.UI;

namespace Veldador.MiniGame
{
    [RequireComponent(typeof(Timer))]
    public class VocabularyManager : MonoBehaviour
    {
        /// <summary>
        /// Memorization and PrePlaying are skipped when PrepareTime is zero or less.
        /// </summary>
        public enum Phase { None, Memorization, PrePlaying, Playing, End }

        private static GameObject VocabularyPrefab;

        [SerializeField] private CanvasGroup MainCanvas;

        [Header("Menu"), Header("Header")] [SerializeField] private RectTransform Menu;
        [SerializeField] private TextMeshProUGUI TitleText;
        [SerializeField] private TextMeshProUGUI InstructionText;
        [SerializeField] private DocumentButton DocumentButton;

        [Header("Main Body")] [SerializeField] private GameObject WordsPanel;
        [SerializeField] private Transform WordTemplate;
        [SerializeField] private Image TextPanel;
        [SerializeField] private TextMeshProUGUI TextPanelContent;

        [Header("Bottom line")] [SerializeField] private Timer Timer;
        [SerializeField] private Button FullPurpleButton;
        [SerializeField] private TextMeshProUGUI FullPurpleButtonText;
        [SerializeField] private Button WhiteNPurpleButton;
        [SerializeField] private TextMeshProUGUI WhiteNPurpleButtonText;

        [Header("Game zone")]
        [SerializeField] private Image BackgroundImage;
        [SerializeField] private Transform DropZonesPanel;
        [SerializeField] private Transform DropZoneTemplate;
        private Veldador.Modele.Game GameData;
        private System.Action<bool> EndGame;
        /// <summary>The zones holding their right word now: a word dragged out takes its point back.</summary>
        int Score => System.Linq.Enumerable.Count(DropZones.Values, z => z.IsCorrect);
        IXMETEC.Module.DocumentReader Document;

        /// <summary>
        /// Both dictionaries are keyed by normalized question text, so questions that normalize
        /// alike share one key: five questions with one duplicate give four tracked words and four
        /// tracked zones.
        /// </summary>
        Dictionary<string,UIWord> Words = new Dictionary<string, UIWord>();
        Dictionary<string,UIDropZone> DropZones = new Dictionary<string, UIDropZone>();
        /// <summary>
        /// Serialized, so the current phase shows in the inspector; the 10-second countdown sound
        /// stops once the phase leaves Memorization.
        /// </summary>
        [SerializeField] Phase CurrentPhase;

        public static void Init()
        {
            if (VocabularyPrefab != null) { return; }
            VocabularyPrefab = Resources.Load<GameObject>("Prefabs/MiniGames/Vocabulary/VocabularyPrefab");
        }
        public static void Display(Veldador.Modele.Game gameData, System.Action<bool> endGame)
        {
            // Init loads the prefab only on its first call.
            Init();
            // The data is assigned after Instantiate, so Awake sees none of it and Start has to
            // wait for it.
            VocabularyManager Vocabulary = GameObject.Instantiate(VocabularyPrefab).GetComponent<VocabularyManager>();
            Vocabulary.GameData = gameData;
            Vocabulary.EndGame = endGame;

        }

        private void Awake()
        {
            // The game stays invisible until SetImage fades the canvas in over half a second.
            MainCanvas.alpha = 0;
            lb_Bird.TakeFocusOnSounds(() => { return this != null; });
        }
        IEnumerator Start()
        {
            // Polls once per frame until data with at least one question has been assigned.
            while (GameData == null || GameData.Questions == null || GameData.Questions.Length == 0) { yield return 0; }
            IXMETEC.UI.Phone.Instance.Hide();

            // The drag layout must be set before any word is dragged, because EndDrag rebuilds it.
            InitVariables();

            // SetImage only starts the image request and returns without waiting for the download;
            // the fade-in happens in its callbacks.
            yield return SetImage();

            Load();
            // Order matters: Load fills Words before the zones are created, and
            // AssociationWordDropZone then pairs the two sets.
            CreateDropZones();

            AssociationWordDropZone();

            TitleText.text = GameData.Title;

            Document = IXMETEC.Module.DocumentReader.DisplayMultiple(GameData.Medias, DocumentButton);

            // Input focus is released once this object has been destroyed.
            Veldador.Player.VeldadorPlayer.Instance.TakeFocusOnInput(() => { return this == null; });

            Preparation();

            LayoutRebuilder.ForceRebuildLayoutImmediate(Menu);
        }
        void InitVariables()
        {
            Vocabulary_DragNDropController.SetLayout(Menu);
        }

        void Load()
        {
            // Stops only when data exists but has no question array.
            if (GameData != null && GameData.Questions == null) { return; }

            IXMETEC.Tools.Utilities.InstantiateFromTemplate(WordTemplate, GameData.Questions.Length, CreateWord);

            List<UIWord> words = new List<UIWord>(Words.Values);
            // Each word is moved to the end of the hierarchy in shuffled order, which reorders the
            // siblings so the word list appears in random order.
            IXMETEC.Tools.Utilities.Shuffle(ref words);
            for (int i = 0; i < words.Count; i++)
            {
                words[i].transform.SetAsLastSibling();
            }

        }


        IEnumerator SetImage()
        {

            // If image is empty, get the value from the question.
            string MediaID = null;
            // The game's own Media is used first; otherwise the first question with a non-blank
            // MediaID is used.
            if (string.IsNullOrWhiteSpace(GameData.Media))
            {
                for (int i = 0; i < GameData.Questions.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(GameData.Questions[i].MediaID))
                    {
                        MediaID = GameData.Questions[i].MediaID;
                        break;
                    }
                }
            }
            else
            {
                MediaID = GameData.Media;
            }

            // If there is no imageID, return
            if (string.IsNullOrWhiteSpace(MediaID))
            {
                LeanTween.alphaCanvas(MainCanvas,1,0.5f);
                yield break;
            }

            // Get and set image
            Modele.VeldadorMedia.Get(MediaID)
                .Then((media) =>
                {
                    IXMETEC.Services.WebDownloading.Sprite(media.FullPath,
                    (sprite) =>
                    {
                        if (sprite != null)
                        {
                            BackgroundImage.sprite = sprite;
                            // Keeps the image's proportions: a 1920 by 1080 texture gives an
                            // aspect ratio of about 1.78.
                            BackgroundImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)sprite.texture.width / sprite.texture.height;
                        }
                        LeanTween.alphaCanvas(MainCanvas, 1, 0.5f);

                    }
                    );
                })
                .Catch((err) =>
                {
                    Debug.LogError("Cannot load Image of the vocabulary : " + GameData.Name + "\n" + err);
                    LeanTween.alphaCanvas(MainCanvas, 1, 0.5f);

                });
        }
        void CreateWord(int index, Transform word)
        {
            UIWord w = word.GetComponent<UIWord>();
            // Each word gets its question text, its correction, the shared text panel and the menu
            // layout.
            w.SetText(GameData.Questions[index].Text, GameData.Questions[index].Correction, TextPanelContent, Menu);

            string name = Utilities.NormalizeStringForComparison(GameData.Questions[index].Text);
            // Only the first question with a given normalized text is kept; later duplicates are
            // still instantiated but not tracked.
            if (!Words.ContainsKey(name))
            {
                Words.Add(name, w);
            }
        }

        void AssociationWordDropZone()
        {
            // Walks every child of the panel and skips any child without a UIDropZone.
            foreach (Transform dropzone in DropZonesPanel)
            {
                UIDropZone dz = dropzone.GetComponent<UIDropZone>();
                if (dz == null) { continue; }

                string name = Utilities.NormalizeStringForComparison(dz.GetName());
                if (!DropZones.ContainsKey(name))
                {
                    DropZones.Add(name, dz);

                    // A word and a zone are linked both ways only when their keys match.
                    if (Words.ContainsKey(name))
                    {
                        Words[name].SetDropZoneTarget(dz);
                        dz.SetWordTarget(Words[name]);
                    }
                }
            }
        }
        void CreateDropZones()
        {
            Utilities.InstantiateFromTemplate(DropZoneTemplate, GameData.Questions.Length,
                (int index, Transform dropzone) =>
                {
                    RectTransform rt;
                    rt = dropzone.transform as RectTransform;
                    // Coordinates are anchor fractions of the background: x,y set the lower-left
                    // corner and z,w the upper-right, so (0.1, 0.2, 0.3, 0.25) spans 10–30% of the
                    // width and 20–25% of the height.
                    rt.anchorMin = new Vector2(GameData.Questions[index].Coordinates.x, GameData.Questions[index].Coordinates.y);
                    rt.anchorMax = new Vector2(GameData.Questions[index].Coordinates.z, GameData.Questions[index].Coordinates.w);
                    dropzone.GetComponent<UIDropZone>().SetName(GameData.Questions[index].Text);




                });
        }
        void Preparation()
        {
            // A PrepareTime of zero or less skips memorization and the prompt and goes straight to
            // Play.
            if (GameData.PrepareTime <= 0) { Play(); return; }
            CurrentPhase = Phase.Memorization;

            if (!string.IsNullOrWhiteSpace(GameData.Instruction)) { InstructionText.text = Utilities.NormalizeString(GameData.Instruction); }
            else { InstructionText.text = Utilities.NormalizeString("Le temps de préparation est écoulé, voyons ce que vous avez retenu. Repositionnez les noms sur chaque élément dans le temps imparti :"); }

            WordsPanel.SetActive(true);

            FullPurpleButtonText.text = "Valider";
            FullPurpleButton.gameObject.SetActive(true);
            FullPurpleButton.onClick.RemoveAllListeners();
            // Valider ends the timer early through ForceEnd instead of changing the phase itself.
            FullPurpleButton.onClick.AddListener(() => { Timer.ForceEnd(); });

            WhiteNPurpleButton.gameObject.SetActive(false);
            TextPanelContent.text = "";

            foreach (string key in Words.Keys) { Words[key].Preparation(); }
            foreach (string key in DropZones.Keys) { DropZones[key].Preparation(); }

            Timer.AddOnEndTimer(PrePlay);
            // At the 10-second mark a countdown sound starts and plays until the phase changes.
            Timer.AddTimeListener(10, () =>
            {
                IXMETEC.Audio.SoundManager.PlaySound("CHRONO-10s", 1, () => { return CurrentPhase != Phase.Memorization; });

            });

            if (GameData.PrepareTime == -1) { Timer.StartTimer(Words.Count * 5); }
            else { Timer.StartTimer((int)GameData.PrepareTime); }


        }

        void PrePlay()
        {
            CurrentPhase = Phase.PrePlaying;
            foreach (string key in DropZones.Keys) { DropZones[key].PrePlay(); }
            WordsPanel.SetActive(false);
            // The prompt's single button hides the prompt and starts Play.
            Proposal.Display(GameData.Title, "Le temps de préparation est écoulé, voyons ce que vous avez retenu.", new string[1] { "Commencer" }, new System.Action<Proposal>[1] { (p) => { p.Hide(); Play(); } }, 10);


        }

        void Play()
        {
            CurrentPhase = Phase.Playing;

            if (!string.IsNullOrWhiteSpace(GameData.Instruction)) { InstructionText.text = Utilities.NormalizeString(GameData.Instruction); }
            else { InstructionText.text = Utilities.NormalizeString("Le temps de préparation est écoulé, voyons ce que vous avez retenu. Repositionnez les noms sur chaque élément dans le temps imparti :"); }

            WordsPanel.SetActive(true);

            FullPurpleButtonText.text = "Valider";
            FullPurpleButton.gameObject.SetActive(true);
            FullPurpleButton.onClick.RemoveAllListeners();
            FullPurpleButton.onClick.AddListener(() => { Timer.ForceEnd(); });
            WhiteNPurpleButton.gameObject.SetActive(false);
            TextPanelContent.color = ColorReferences.DarkPurple;

            foreach (string key in Words.Keys) { Words[key].Play(); }
            foreach (string key in DropZones.Keys) { DropZones[key].Play(); }

            Timer.AddOnEndTimer(End);
            // Without a positive ExecuteTime the player gets five seconds per tracked word, e.g. 6
            // words give 30 seconds.
            if (GameData.ExecuteTime <= 0) { Timer.StartTimer(Words.Count * 5); }
            else { Timer.StartTimer((int)GameData.ExecuteTime); }
        }

        void End()
        {
            CurrentPhase = Phase.End;

            // All or nothing: 3 of 4 zones correct counts as a failure.
            if (Score == DropZones.Count)
            {
                Success();
            }
            else
            {
                Failed();
            }

            WhiteNPurpleButtonText.text = "Continuer";
            WhiteNPurpleButton.gameObject.SetActive(true);
            WhiteNPurpleButton.onClick.RemoveAllListeners();
            // Continuer quits; the other button toggles between the correction and the player's
            // answers.
            WhiteNPurpleButton.onClick.AddListener(() => { Quit(); });

            FullPurpleButtonText.text = "Voir la correction";
            FullPurpleButton.gameObject.SetActive(true);
            FullPurpleButton.onClick.RemoveAllListeners();
            FullPurpleButton.onClick.AddListener(() => { SeeCorrection(); });

            foreach (string key in Words.Keys) { Words[key].End(); }
            foreach (string key in DropZones.Keys) { DropZones[key].End(); }
        }

        void Quit()
        {
            if (Document != null) { Document.Destroy(); }

            // The callback runs once and is then cleared.
            if (EndGame != null)
            {
                EndGame(Score == DropZones.Count);
                EndGame = null;
            }
            // The logged score is 1.0 or 0.0, not the fraction of correct zones.
            Modele.Log.Game(GameData.id, Score == DropZones.Count ? 1.0f : 0.0f)
                 .Then((json) => { })
                 .Catch((err) => { });

            Destroy(this.gameObject);
        }
        void Success()
        {
            InstructionText.text = Utilities.NormalizeString("Bravo, vous avez identifié tous les éléments !");
            // With no correction text the panel is hidden, and the instruction text alone reports
            // the result.
            if (string.IsNullOrWhiteSpace(GameData.Correction)) { TextPanel.gameObject.SetActive(false); return; }

            TextPanel.color = ColorReferences.LightGreen;
            TextPanelContent.color = ColorReferences.DarkGreen;
            TextPanelContent.text = Utilities.NormalizeString(GameData.Correction);

        }
        void Failed()
        {
            InstructionText.text = Utilities.NormalizeString("Dommage, vous n'avez pas réussi à identifier tous les éléments. Vous ferez mieux la prochaine fois !");
            if (string.IsNullOrWhiteSpace(GameData.Correction)) { TextPanel.gameObject.SetActive(false); return; }

            TextPanel.color = ColorReferences.LightRed;
            TextPanelContent.color = ColorReferences.DarkRed;
            TextPanelContent.text = Utilities.NormalizeString(GameData.Correction);
        }

        void SeeCorrection()
        {
            FullPurpleButtonText.text = "Voir mes réponses";

            FullPurpleButton.onClick.RemoveAllListeners();
            // The same button flips between SeeCorrection and SeeMyAnswers by swapping its
            // listener.
            FullPurpleButton.onClick.AddListener(() => { SeeMyAnswers(); });

            foreach (string key in DropZones.Keys) { DropZones[key].SeeCorection(); }
        }
        void SeeMyAnswers()
        {
            FullPurpleButtonText.text = "Voir la correction";

            FullPurpleButton.onClick.RemoveAllListeners();
            FullPurpleButton.onClick.AddListener(() => { SeeCorrection(); });

            foreach (string key in DropZones.Keys) { DropZones[key].SeeMyAnswer(); }
        }
    }
}
