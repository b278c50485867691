/*
 * Debug picker that lists every scenario or every minigame as a card, filters the cards by a
 * search text after a short pause in typing, and runs the chosen entry before hiding itself. The
 * search text and the last mode are kept in PlayerPrefs, so the list reopens in its previous
 * state.
 */
using Veldador.Modele;
using Veldador.Runner;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.Debugage
{
    public class ScenarioNGameSelector : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Title;
        [SerializeField] private UI.LabeledButton ScenarioCardTemplate;
        [SerializeField] private Button Close;
        [SerializeField] private TMP_InputField SearchField;
        [SerializeField] private Button ScenarioMode;
        [SerializeField] private Button MinigameMode;

        private static readonly string PlayerPrefsSearchFieldKey = "sNg.search";
        /// <summary>
        /// Stores 0 for scenario mode and 1 for minigame mode, as written by Show.
        /// </summary>
        private static readonly string PlayerPrefsIsScenarioMode = "sNg.mode";
        private List<UI.LabeledButton> Cards = new List<UI.LabeledButton>();
        private void Awake()
        {
            Close.onClick.AddListener(Hide);
            SearchField.onValueChanged.AddListener(AskUpdate);
            // Set after the listener is added, so restoring the saved text goes through AskUpdate
            // like a typed change.
            SearchField.text = PlayerPrefs.GetString(PlayerPrefsSearchFieldKey);
            
            ScenarioMode.onClick.AddListener(() => Show(true));
            MinigameMode.onClick.AddListener(() => Show(false));

            // The list is built at wake only when a mode was saved earlier; otherwise it waits for
            // a mode button.
            if (PlayerPrefs.HasKey(PlayerPrefsIsScenarioMode))
            {
                Show(PlayerPrefs.GetInt(PlayerPrefsIsScenarioMode) == 0);
            }
        }

        /// <summary>
        /// StopAllCoroutines cancels the pending filter on each keystroke, so only the last change
        /// within half a second applies the filter.
        /// </summary>
        private void AskUpdate(string searchText)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateSearchResult());
            PlayerPrefs.SetString(PlayerPrefsSearchFieldKey, searchText);
        }

        private IEnumerator UpdateSearchResult()
        {
            yield return new WaitForSeconds(0.5f);

            bool searchIsEmpty = string.IsNullOrWhiteSpace(SearchField.text);

            // An empty or whitespace search shows every card.
            for (int i = 0; i < Cards.Count; i++)
            {
                Cards[i].Show(searchIsEmpty || NameContainSearchText(Cards[i].Label, SearchField.text));
            }
        }

        /// <summary>
        /// Chooses the sorted scenarios or games, sets the title and saves the mode, then fills one
        /// card per entry from the template; each click handler captures its index and the chosen
        /// array to run that entry.
        /// </summary>
        public void Show(bool isScenario)
        {
            Scenario[] scenarios = null;
            Game[] games = null;

            int length;

            if (isScenario)
            {
                scenarios = Scenario.SortedScenarios;
                length = scenarios.Length;

                Title.text = "Choisissez un scénario";

                PlayerPrefs.SetInt(PlayerPrefsIsScenarioMode, 0);

            }
            else
            {
                games = Game.SortedGames;
                length = games.Length;
                
                Title.text = "Choisissez un minijeu";

                PlayerPrefs.SetInt(PlayerPrefsIsScenarioMode, 1);
            }

            bool searchIsEmpty = string.IsNullOrWhiteSpace(SearchField.text);

            // The cards are reused or destroyed below, so the list is built again.
            Cards.Clear();
            Utilities.InstantiateFromTemplate(ScenarioCardTemplate, length, (index, card) =>
            {
                // Listeners are cleared first so a reused card does not keep a handler from the
                // previous mode.
                card.RemoveAllListeners();
                card.AddListener(() =>
                {
                    if (isScenario)
                    {
                        ScenarioRunner.Run(scenarios[index].id);
                    }
                    else
                    {
                        GameRunner.Run(games[index].id, null);
                    }

                    Hide();
                });
                card.Label = isScenario ? $"{scenarios[index].Name} - {scenarios[index].Title}" : $"{games[index].Name} - {games[index].Title}";
                card.Show(searchIsEmpty || NameContainSearchText(card.Label, SearchField.text));

                Cards.Add(card);
            });

            this.gameObject.SetActive(true);
            SearchField.Select();
        }

        /// <summary>
        /// Both texts go through the same NormalizeStringForComparison call, so the match is a
        /// substring test on the normalized forms.
        /// </summary>
        private bool NameContainSearchText(string name, string search)
        {
            return name.NormalizeStringForComparison(true).Contains(search.NormalizeStringForComparison(true));
        }

        private void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
