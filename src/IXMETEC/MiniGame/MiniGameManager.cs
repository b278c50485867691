/*
 * Holds the shared answer tags and highlight colours of the mini-games and two entry points: Init
 * loads each game's resources, and CleanAll hides the game screens that may be showing.
 */
using Veldador.Player;
using IXMETEC.MiniGame;
using DragDrop;
using UnityEngine;
using Veldador.Games;
using Veldador.Modele;
using IXMETEC;
using IXMETEC.Module;
using Veldador.MiniGame;

namespace IXMETEC.MiniGame
{
    public static class MiniGameManager
    {
        public static readonly string CorrectTag = "CorrectAnswer";
        public static readonly string WrongTag = "WrongAnswer";

        /// <summary>
        /// Light green and light red, given as 0–255 channels and converted to Unity Color.
        /// </summary>
        public static Color Green = new Color32(165, 253, 174, 255);
        public static Color Red = new Color32(255, 142, 144, 255);


        public static void Init()
        {
            VocabularyManager.Init();
            QuizzABC.Init();
            FillGap.Init();
            ImageQuiz.Init();
            WordQuiz.Init();
        }

        public static void CleanAll()
        {
            QuizzABC.Hide();
            FillGap.Hide();
            ImageQuiz.Hide();
            WordQuiz.Hide();
            Tableau.Hide();

        }
    }
}
