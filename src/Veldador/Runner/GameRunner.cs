/*
 * Loads a mini-game definition by id or by name and opens the display that matches its type slug.
 * The static Run and RunName create a runner, fetch the Game into GameData, and then call the
 * instance Run. A blank id or name reports endGame(true) at once and returns null; a failed fetch
 * logs the error and reports endGame(false). An unknown slug shows a proposal whose single button
 * closes it and reports success.
 */
using UnityEngine;
using System;
using Veldador.Modele;
using RSG;
using UnityEngine.Video;
using IXMETEC.MiniGame;
using IXMETEC.UI.Toaster;

namespace Veldador.Runner
{
    public class GameRunner
    {
        /// <summary>
        /// Set by GetGame or GetGameByName; the instance Run needs it to be loaded first.
        /// </summary>
        private Game GameData;

        #region Static Methods
        /// <summary>
        /// Wraps Game.Get in a plain Promise and stores the game before resolving, so that Then
        /// continuations can call Run.
        /// </summary>
        public Promise GetGame(string id)
        {
            Promise prom = new Promise();

            Game.Get(id).Then(game =>
            {
                GameData = game;
                prom.Resolve();
            }).Catch(err =>
            {
                prom.Reject(err);
            });

            return prom;
        }

        public Promise GetGameByName(string name)
        {
            Promise prom = new Promise();

            Game.GetByName(name).Then(game =>
            {
                GameData = game;
                prom.Resolve();
            }).Catch(err =>
            {
                prom.Reject(err);
            });

            return prom;
        }

        /// <summary>
        /// Returns the runner at once, before the game has loaded; endGame may be null.
        /// </summary>
        public static GameRunner Run(string id, Action<bool> endGame = null)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                if (endGame != null)
                    endGame(true);
                return null;
            }
            GameRunner runner = new GameRunner();
            runner.GetGame(id).Then(() => runner.Run(endGame)).Catch(err =>
            {
                Debug.LogError("Failed to run the game " + id + "\n" + err);
                if (endGame != null)
                    endGame(false);
            });
            return runner;
        }

        public static GameRunner RunName(string name, Action<bool> endGame = null)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                if (endGame != null)
                    endGame(true);
                return null;
            }
            GameRunner runner = new GameRunner();
            runner.GetGameByName(name).Then(() => runner.Run(endGame)).Catch(err =>
            {
                Debug.LogError("Failed to run the game " + name + "\n" + err);
                if (endGame != null)
                    endGame(false);
            });
            return runner;
        }
        #endregion

        /// <summary>
        /// Initializes the game and then dispatches on its type slug. The three table types share
        /// one display. Every known case returns, so the fallback proposal appears only for unknown
        /// slugs.
        /// </summary>
        public void Run(Action<bool> endGame = null)
        {
            GameData.Init();

            switch (GameData.gameType.Slug)
            {
                //Texte à trous
                case "gap_fill":
                    Games.FillGap.Display(GameData, endGame);
                    return;

                //ABC - Vrai/Faux
                case "quiz_simple":
                case "true_false":
                    QuizzABC.Display(GameData, endGame);
                    return;
                //Tableau - Quiz
                case "quiz_table":
                    MiniGame.Tableau.Display(GameData, endGame);
                    return;

                //Tableau - Glisser-Déposer
                case "drag_drop":
                    MiniGame.Tableau.Display(GameData, endGame);
                    return;

                //Tableau - colonne par colonne
                case "cell_by_cell":
                    MiniGame.Tableau.Display(GameData, endGame);
                    return;

                //Réordonner
                case "reorder":
                    // A blank text on the first question selects the image version, and any text
                    // selects the word version; the game must have at least one question.
                    if (string.IsNullOrWhiteSpace(GameData.Questions[0].Text))
                        DragDrop.ImageQuiz.Display(GameData, endGame);
                    else
                        DragDrop.WordQuiz.Display(GameData, endGame);
                    return;

                //Vocabualire
                case "vocabulary":
                    MiniGame.VocabularyManager.Display(GameData, endGame);
                    return;
            }

            // The single "Passer le jeu" button hides the proposal and reports the game as passed.
            Proposal.Display("Mini-Jeu", "de type Inconnu", new string[] { "Passer le jeu" }, new Action<Proposal>[] {
                    (p) => {
                        p.Hide();
                        if(endGame != null)
                        endGame(true);
                    }
                },4);

        }
    }
}
