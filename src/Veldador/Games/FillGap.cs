/*
 * Shows a fill-in-the-gap game from a prefab, one instance at a time. The static Display destroys
 * any earlier instance and instantiates a new one: the revision prefab inside an open revision
 * panel, or the normal prefab otherwise. It then wires the media count badge, hands over the game
 * data and end callback, and calls Initialise, which fills the text body, title, instruction and
 * media button. The end button first runs Validate, which marks each gap through the body and
 * counts the correct ones, then switches itself to QuitGame, which logs the score, reports success
 * to the callback and destroys the game.
 */
using UnityEngine;
using System;


using Veldador.Modele;

using TMPro;
using IXMETEC.Services;
using IXMETEC.Tools;
using UnityEngine.UI;

namespace Veldador.Games{
    public class FillGap : MonoBehaviour
    {
        /// <summary>
        /// The one live game; Display replaces it and Hide destroys it.
        /// </summary>
        public static FillGap CurrentlyDisplayed = null;
        private Game GameData = null;
        
        [SerializeField] private GameObject _game;
        [SerializeField] private TextMeshProUGUI Title;
        [SerializeField] private TextMeshProUGUI Instruction;
        [SerializeField] private TextBody _body;


        // Header button for the medias.
        [SerializeField] public Button DocumentButton;
        public RectTransform DocumentButtonNumber;
        public TextMeshProUGUI numberOfMedia;
        
        // Footer Buttons
        [SerializeField] private Button EndButton ;

        /// <summary>
        /// The caller's callback, given whether every gap was right; QuitGame calls it once and
        /// then drops it.
        /// </summary>
        private System.Action<bool> EndGame;

        private static GameObject Prefab = null;
        private static GameObject PrefabRevision = null;

        // End results
        private int CorrectAnswers = 0;
        private int TotalAnswers = 0;
        private bool Success = false;


        public static void Init(){
            Prefab = Resources.Load<GameObject>("Prefabs/MiniGames/FillGap/FillGapPrefab");
            PrefabRevision = Resources.Load<GameObject>("Prefabs/MiniGames/FillGap/FillGapRevision");
            return;
        }
        public static void Display( Game gameData, System.Action<bool> endGame ){
            if(CurrentlyDisplayed != null){
                GameObject.Destroy(CurrentlyDisplayed.gameObject);
            }
            // Only Prefab is checked, because Init loads both prefabs together.
            if(Prefab == null){
                Init();
            }
            // As for the ABC quiz, an open revision panel takes the revision prefab inside it.
            if (IXMETEC.Module.Revision.Panel != null)
                CurrentlyDisplayed = GameObject.Instantiate(PrefabRevision, IXMETEC.Module.Revision.Panel, false).GetComponent<FillGap>();
            else
                CurrentlyDisplayed = GameObject.Instantiate(Prefab).GetComponent<FillGap>();
            // The badge is the child named Number under the new instance's document button, and
            // its text is the first TextMeshProUGUI below that.
            CurrentlyDisplayed.DocumentButtonNumber = CurrentlyDisplayed.DocumentButton.transform.Find("Number").GetComponent<RectTransform>();
            CurrentlyDisplayed.numberOfMedia = CurrentlyDisplayed.DocumentButtonNumber.GetComponentInChildren<TextMeshProUGUI>();
            // GameData and EndGame are set only after Instantiate, so Awake cannot use them, and
            // Initialise must come last.
            CurrentlyDisplayed.GameData = gameData;
            CurrentlyDisplayed.EndGame=endGame;
            CurrentlyDisplayed.Initialise();
        }

        private void Awake() {
            TakeFocus();
            IXMETEC.UI.Phone.Instance.Hide();
            EndButton.onClick.AddListener(Validate);
        }
        private void TakeFocus(){
            // The input-focus predicate turns true once CurrentlyDisplayed compares equal to null,
            // which Unity's overloaded == also reports for a destroyed object; sound focus lasts
            // while this component is alive.
            Veldador.Player.VeldadorPlayer.Instance.TakeFocusOnInput(()=>{return CurrentlyDisplayed == null;});
            lb_Bird.TakeFocusOnSounds(() => { return this != null; });
        }
        // Initialise the body text to hide the words that needs to be entered by the player.
        public void Initialise(){
            _body.Initialise(GameData);
            TitleInstructions();
            DocumentOrImage();
            _game.SetActive(true);
            return;
        }
        // Title and instructions

        public void TitleInstructions(){
            Title.text = Utilities.NormalizeString(GameData.Title);
            // A blank instruction hides the instruction's parent object instead of showing an
            // empty line.
            if(string.IsNullOrWhiteSpace(GameData.Instruction)){
                Instruction.transform.parent.gameObject.SetActive(false);
            }else{
                Instruction.text = Utilities.NormalizeString(GameData.Instruction);
            }
        }
    
        private void DocumentOrImage(){
            // No document, hide the button
            if(GameData.Medias.Length==0 || GameData.Medias[0]==null || GameData.Medias[0].id==null){
                this.DocumentButton.gameObject.SetActive(false);
                return;
            }
            
            VeldadorMedia[] medias = new VeldadorMedia[GameData.Medias.Length];
            int len = 0;
            for(len = 0;len< GameData.Medias.Length; len++){
                medias[len]= GameData.Medias[len].Media;
            }
            // The count badge shows only for several medias, e.g. three medias display "3"; a
            // single media shows no badge.
            if(len>1){
                DocumentButtonNumber.gameObject.SetActive(true);
                numberOfMedia.text = len.ToString();
            }else{
                DocumentButtonNumber.gameObject.SetActive(false);
            }
            // The reader is built on the document button and its result is hidden immediately.
            IXMETEC.Module.DocumentReader.DisplayMultiple(medias, DocumentButton).Hide();
            return;
        }

        // Validate the user entries, coloring them appropriately.
        private void Validate(){
            // Swapping listeners makes the same button validate on the first click and quit on the
            // next.
            EndButton.onClick.RemoveListener(Validate);
            EndButton.onClick.AddListener(QuitGame);
            Success=true;
            // Gaps are counted from the first question only.
            TotalAnswers = GameData.Questions[0].Answers.Length;
            CorrectAnswers=0;
            for (int i = 0; i < GameData.Questions[0].Answers.Length; i++){
                bool isCorrect =_body.DisplayCorrection(i);
                // Success stays true only if every gap is correct: with 4 gaps and 3 right,
                // CorrectAnswers is 3 and Success is false.
                Success &= isCorrect;
                if(isCorrect){CorrectAnswers+=1;}
            }
            EndButton.GetComponentInChildren<TextMeshProUGUI>().text = "Continuer";
            return;
        }    
        // Quit Game button
        private void QuitGame(){
            float Score = 0.0f;

            // With no gaps the score stays 0 rather than dividing by zero; 3 of 4 right gives
            // 0.75.
            if(TotalAnswers>0){
                Score = ((float)CorrectAnswers)/TotalAnswers;
            }
                
            // The log result and any error are ignored; the game closes without waiting for them.
            Modele.Log.Game(GameData.id, Score)
                .Then((json) => { })
                .Catch((err) => { });


            IXMETEC.Module.DocumentReader.Clear();
            EndGame?.Invoke(Success);
            // Cleared so that a later call cannot report the result a second time.
            EndGame = null;
            GameObject.Destroy(this.gameObject);
        }

        /// <summary>
        /// Closes the current game without calling its end callback or logging a score.
        /// </summary>
        public static void Hide(){
            if(CurrentlyDisplayed != null){
                IXMETEC.Module.DocumentReader.Clear();
                GameObject.Destroy(CurrentlyDisplayed.gameObject);
            }

        }
    }
}
