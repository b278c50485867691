using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Veldador.Web.GQL;

using RSG;

using UnityEngine;

namespace Veldador.Modele
{
    /// <summary>
    /// Holds the type Game.Media. A Game also has a field named Media (the id of its background
    /// image), and one class cannot declare a field and a nested type with the same name, so the
    /// type is declared here and Game inherits it: Game.Media names the type, game.Media reads the
    /// field.
    /// </summary>
    public abstract class MediaLinks
    {
        /// <summary>
        /// A media linked to a game, known by its id only. Game.MediasLinked adds the media row.
        /// </summary>
        [Serializable]
        public class Media
        {
            [GraphQL("media_id")]
            public string id;
        }
    }

    /// <summary>
    /// Mini-game definition, cached globally by id. Short queries fetch only the fields tagged
    /// "short": enough to list the games and to score them into the gauges.
    /// </summary>
    [Serializable]
    [GraphQLClass("game")]
    public class Game : MediaLinks
    {
        [GraphQL(null, "short")]
        public string id;
        [GraphQL("name", "short")]
        public string Name;
        [GraphQL("title", "short")]
        public string Title;
        [GraphQL("instruction")]
        public string Instruction;
        [GraphQL("correction")]
        public string Correction;

        /// <summary>
        /// Id of the background image of a vocabulary game. When blank, the first question with a
        /// MediaID supplies it.
        /// </summary>
        [GraphQL("media_id")]
        public string Media;

        /// <summary>
        /// No correction is shown between questions, and the game moves straight on.
        /// </summary>
        [GraphQL("hide_answers")]
        public bool HideAnswers;

        [GraphQL("gameType")]
        public GameType gameType;

        /// <summary>
        /// Questions, table layout, times and medias are absent from short queries, so Init and the
        /// mini-games need a full load.
        /// </summary>
        [GraphQL("questions")]
        public Question[] Questions;

        [GraphQL("lines")]
        public int Lines;
        [GraphQL("columns")]
        public int Columns;
        [GraphQL("line_head")]
        public bool LineHead;
        [GraphQL("column_head")]
        public bool ColumnHead;

        /// <summary>
        /// Line and column headers together. Init splits them into SortedLines and SortedColumns.
        /// </summary>
        [GraphQL("headers")]
        public Header[] Headers;
        public Header[] SortedColumns;
        public Header[] SortedLines;

        /// <summary>
        /// Matrix[line][column] is the question placed in that cell of the table, or null. Built by
        /// Init with Lines rows of Columns cells.
        /// </summary>
        public Question[][] Matrix;

        /// <summary>
        /// Memorization and playing times in seconds. A value of zero or less skips memorization or
        /// gives a default playing time, and a PrepareTime of -1 gives a default memorization time.
        /// </summary>
        [GraphQL("prepare_time")]
        public float PrepareTime;
        [GraphQL("execute_time")]
        public float ExecuteTime;

        [GraphQL("medias")]
        public MediasLinked[] Medias;

        /// <summary>
        /// Points each gauge receives for this game, scaled by the game's success.
        /// </summary>
        [GraphQL("gameScores", "short")]
        public GameScore[] GameScores;

        /// <summary>
        /// Sorts the headers by Order into SortedColumns and SortedLines, and places each question
        /// in Matrix at its Line and Column. Questions outside the Lines x Columns table are left
        /// out of Matrix, so games that are not tables get an empty one.
        /// </summary>
        public void Init()
        {
            List<Header> columns = new List<Header>();
            List<Header> lines = new List<Header>();
            for (int i = 0; i < Headers.Length; i++)
            {
                if (Headers[i].IsColumn)
                    columns.Add(Headers[i]);
                else
                    lines.Add(Headers[i]);
            }
            columns.Sort((a, b) => a.Order.CompareTo(b.Order));
            lines.Sort((a, b) => a.Order.CompareTo(b.Order));
            SortedColumns = columns.ToArray();
            SortedLines = lines.ToArray();

            // A missing size reads as int.MinValue, and is taken as an empty table.
            int lineCount = Lines > 0 ? Lines : 0;
            int columnCount = Columns > 0 ? Columns : 0;
            Matrix = new Question[lineCount][];
            for (int i = 0; i < lineCount; i++)
                Matrix[i] = new Question[columnCount];
            for (int i = 0; i < Questions.Length; i++)
            {
                if (Questions[i].Line >= 0 && Questions[i].Line < lineCount
                    && Questions[i].Column >= 0 && Questions[i].Column < columnCount)
                    Matrix[Questions[i].Line][Questions[i].Column] = Questions[i];
            }
        }

        /// <summary>
        /// Filled by InitCache with the short version of every game.
        /// </summary>
        public static Dictionary<string, Game> Games = new Dictionary<string, Game>();

        /// <summary>
        /// A new array on each read, sorted by Name. A null Name throws.
        /// </summary>
        public static Game[] SortedGames
        {
            get
            {
                Game[] games = Games.Values.ToArray();
                Array.Sort(games, (a, b) => a.Name.CompareTo(b.Name));
                return games;
            }
        }

        /// <summary>
        /// Reloads the short version of every game. Duplicate ids keep the first one. Errors are
        /// logged and then passed on.
        /// </summary>
        public static Promise InitCache()
        {
            Promise returnPromise = new Promise();
            GraphQL.Query<Game>(null, "short")
            .Then(games => {
                Games.Clear();
                for (int i = 0; i < games.Length; i++)
                {
                    if (!Games.ContainsKey(games[i].id))
                        Games.Add(games[i].id, games[i]);
                }
                returnPromise.Resolve();
            })
            .Catch(err =>
            {
                Debug.LogError(err);
                returnPromise.Reject(err);
            });
            return returnPromise;
        }

        /// <summary>
        /// Loads the full game. Rejects when no row matches the id, and otherwise resolves the
        /// first row.
        /// </summary>
        public static Promise<Game> Get(string id)
        {
            Promise<Game> returnPromise = new Promise<Game>();

            GraphQL.Query<Game>(GraphQLArgs.WhereId(id))
            .Then(games => {
                if (games == null || games.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Game with an id of " + id));
                    return;
                }
                returnPromise.Resolve(games[0]);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }

        /// <summary>
        /// Loads the full game. Rejects when no row has that name, and otherwise resolves the first
        /// row.
        /// </summary>
        public static Promise<Game> GetByName(string name)
        {
            Promise<Game> returnPromise = new Promise<Game>();

            GraphQL.Query<Game>(GraphQLArgs.WhereName(name))
            .Then(games => {
                if (games == null || games.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Game with a name of " + name));
                    return;
                }
                returnPromise.Resolve(games[0]);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }

        [Serializable]
        [GraphQLClass("game_type")]
        public class GameType
        {
            [GraphQL("slug")]
            public string Slug;
        }

        /// <summary>
        /// One question, or one cell of a table game. Answers keep the order the server returns.
        /// </summary>
        [Serializable]
        [GraphQLClass("question")]
        public class Question
        {
            [GraphQL("text")]
            public string Text;
            [GraphQL("answers")]
            public Answer[] Answers;
            [GraphQL("media_id")]
            public string MediaID;
            [GraphQL("correction")]
            public string Correction;

            /// <summary>
            /// Raw "x;y;z;w" text with a point as decimal separator, read by Coordinates.
            /// </summary>
            [GraphQL("coordinates")]
            public string _coordinates;

            /// <summary>
            /// Drop zone of a vocabulary word as normalized anchors: (x,y) is the min corner and
            /// (z,w) the max corner. Missing or unreadable values are 0.
            /// </summary>
            public Vector4 Coordinates
            {
                get
                {
                    float[] values = new float[4];
                    if (!string.IsNullOrWhiteSpace(_coordinates))
                    {
                        string[] parts = _coordinates.Split(';');
                        for (int i = 0; i < parts.Length && i < values.Length; i++)
                            float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                    }
                    return new Vector4(values[0], values[1], values[2], values[3]);
                }
            }

            /// <summary>
            /// Cell of the question in a table game, both 0-based.
            /// </summary>
            [GraphQL("line")]
            public int Line;
            [GraphQL("column")]
            public int Column;

            [GraphQL("questionType")]
            public QuestionType questionType;

            [Serializable]
            [GraphQLClass("answer")]
            public class Answer
            {
                [GraphQL("text")]
                public string Text;
                [GraphQL("is_correct")]
                public bool IsCorrect;
            }

            [Serializable]
            [GraphQLClass("question_type")]
            public class QuestionType
            {
                [GraphQL("slug")]
                public string Slug;
            }
        }

        /// <summary>
        /// Header of a table line or column: a text, or the id of an image media.
        /// </summary>
        [Serializable]
        [GraphQLClass("game_header")]
        public class Header
        {
            [GraphQL("content")]
            public string Content;
            [GraphQL("media_id")]
            public string Image;
            [GraphQL("is_column")]
            public bool IsColumn;
            [GraphQL("order")]
            public int Order;
        }

        /// <summary>
        /// A media linked to this game, with the media row itself.
        /// </summary>
        [Serializable]
        [GraphQLClass("game_media")]
        public class MediasLinked : Media
        {
            [GraphQL("media")]
            public VeldadorMedia Media;
        }

        [Serializable]
        [GraphQLClass("game_score")]
        public class GameScore
        {
            [GraphQL]
            public string jauge_id;
            [GraphQL]
            public int score;
        }
    }
}
