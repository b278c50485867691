/*
 * Promotion model that loads the current user's promotion through GraphQL, picks one, and orders
 * its course content. Get queries by the user id stored in PlayerPrefs under "user.id". It keeps
 * promotions that have not ended or that have a sequence open today for that user, chooses the
 * earliest start, and then sorts levels and sequences in place through Order. GetNoSession does
 * the same for promotions titled "NoSession", with no date filter. Date strings are parsed on
 * first read and cached, and GetSequence looks sequences up through a cache built on first use.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Veldador.Web.GQL;

using RSG;

using UnityEngine;

namespace Veldador.Modele
{
    [Serializable]
    [GraphQLClass("promotion")]
    public class Promotion
    {
        [GraphQL]
        public string id;
        [GraphQL("course")]
        public Course Course;
        [GraphQL("title")]
        public string Title;
        [GraphQL("start_date")]
        public string startDate;
        [GraphQL("end_date")]
        public string endDate;
        [GraphQL("type")]
        public PromotionType Type;

        [GraphQL("sequences")]
        public PromotionSequence[] Sequences;
        [GraphQL("users")]
        public PromotionUser[] Users;

        /// <summary>
        /// Parses startDate with DateTime.Parse on the first read and caches the result. MinValue
        /// means "not parsed yet", so a blank string keeps yielding MinValue and is checked again
        /// on each read. An unparsable string throws FormatException.
        /// </summary>
        public DateTime StartDate {
            get
            {
                if (_startDate == DateTime.MinValue && !string.IsNullOrWhiteSpace(startDate))
                    _startDate = DateTime.Parse(startDate);
                return _startDate;
            }
        }

        /// <summary>
        /// Works the same way as StartDate, using endDate.
        /// </summary>
        public DateTime EndDate {
            get
            {
                if (_endDate == DateTime.MinValue && !string.IsNullOrWhiteSpace(endDate))
                    _endDate = DateTime.Parse(endDate);
                return _endDate;
            }
        }

        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MinValue;
        /// <summary>
        /// Keys join the level id and the sequence id with "|". For example, level "L1" and
        /// sequence "S3" give "L1|S3", so the same sequence id under two levels yields two entries.
        /// </summary>
        private Dictionary<string, Sequence> SequencesById = new Dictionary<string, Sequence>();

        /// <summary>
        /// A non-empty dictionary counts as already built. A course with no sequences at all is
        /// rescanned on every call. Add throws if the same level/sequence pair occurs twice.
        /// </summary>
        private void SortSequenceById()
        {
            if (SequencesById.Count > 0)
                return;
            for (int i = 0; i < Course.Levels.Length; i++)
                for (int j = 0; j < Course.Levels[i].Sequences.Length; j++)
                    SequencesById.Add(Course.Levels[i].id + "|" + Course.Levels[i].Sequences[j].id, Course.Levels[i].Sequences[j]);
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown level/sequence pair.
        /// </summary>
        public Sequence GetSequence(string levelId, string sequenceId)
        {
            SortSequenceById();
            string key = levelId + "|" + sequenceId;
            if (SequencesById.ContainsKey(key))
                return SequencesById[key];
            return null;
        }

        /// <summary>
        /// Sorts Course.Levels in place by Order. For each level it first runs CleanData on every
        /// sequence, which drops a lone blank scenario entry, and then sorts that level's sequences
        /// by Order. Array.Sort is unstable, so equal Order values may come out in any order.
        /// </summary>
        private void Order()
        {
            Array.Sort(Course.Levels, (Level l1, Level l2) => { return l1.Order.CompareTo(l2.Order); });
            for (int i = 0; i < Course.Levels.Length; i++)
            {
                for (int j = 0; j < Course.Levels[i].Sequences.Length; j++)
                    Course.Levels[i].Sequences[j].CleanData();

                Array.Sort(Course.Levels[i].Sequences, (Sequence s1, Sequence s2) => { return s1.Order.CompareTo(s2.Order); });
            }
        }

        private T[] Order<T>(T[] array, Func<int, T, T> compare)
        {
            T[] result = new T[array.Length];
            for (int i = 0; i < array.Length; i++)
            {

            }
            return result;
        }

        /// <summary>
        /// True when any non-null sequence belongs to the stored user id and today's date falls
        /// between its start and end dates inclusive, comparing date parts only. For example, a
        /// sequence ending today at 09:00 still counts at 18:00. promotion.Sequences must be
        /// non-null.
        /// </summary>
        public static bool hasValidSequence(Promotion promotion)
        {
            var now = DateTime.Now;
            var userId = PlayerPrefs.GetString("user.id");
            for (int i = 0; i < promotion.Sequences.Length; i++)
            {
                var sequence = promotion.Sequences[i];
                if (sequence != null && sequence.StartDate.Date <= now.Date 
                    && sequence.EndDate.Date >= now.Date && sequence.UserId == userId)
                    return true;
            }
            return false;
        }

        public static Promise<Promotion> Get()
        {
            Promise<Promotion> returnPromise = new Promise<Promotion>();
            // Rejects with "No Promotion" only when the query returns nothing. If promotions exist
            // but none qualifies, the promise resolves with null.
            GraphQL.Query<Promotion>(GraphQLArgs.WhereUserId(PlayerPrefs.GetString("user.id")))
            .Then(promotions => {
                if (promotions == null || promotions.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Promotion"));
                    return;
                }
                DateTime now = System.DateTime.Now;
                Promotion best_promotion = null;
                foreach (var promo in promotions){
                    // An end date at or after midnight today qualifies. A blank endDate stays
                    // MinValue, which leaves only the sequence check. Among qualifying promotions
                    // the earliest StartDate wins, and ties keep the first one found.
                    if (promo.EndDate >= now.Date || hasValidSequence(promo))
                    {
                        if (best_promotion == null || best_promotion.StartDate > promo.StartDate)
                            best_promotion = promo;
                    }
                }
                if (best_promotion != null)
                    best_promotion.Order();
                returnPromise.Resolve(best_promotion);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }

        public static Promise<Promotion> GetNoSession()
        {
            // Anonymous filter object in the where/_eq shape, matching the title "NoSession"
            // exactly.
            var g = new { where = new { title = new { _eq = "NoSession" } } };
            Promise<Promotion> returnPromise = new Promise<Promotion>();
            GraphQL.Query<Promotion>(g)
            .Then(promotions => {
                if (promotions == null || promotions.Length == 0)
                {
                    returnPromise.Reject(new Exception("No Promotion"));
                    return;
                }
                // The list is known to be non-empty here, so best_promotion is always set and
                // Order can be called without a null check.
                Promotion best_promotion = null;
                foreach (var promo in promotions){
                    if (best_promotion == null || best_promotion.StartDate > promo.StartDate)
                        best_promotion = promo;
                }
                best_promotion.Order();
                returnPromise.Resolve(best_promotion);
            })
            .Catch(err =>
            {
                returnPromise.Reject(err);
            });

            return returnPromise;
        }

        [Serializable]
        [GraphQLClass("promotion_type")]
        public class PromotionType
        {
            [GraphQL]
            public string id;
            [GraphQL("name")]
            public string Name;
            [GraphQL("description")]
            public string Decription;
            [GraphQL("slug")]
            public string Slug;
        }

        /// <summary>
        /// Assigns a sequence to a user between two dates, using the same lazy date parsing as
        /// Promotion.
        /// </summary>
        [Serializable]
        [GraphQLClass("promotion_sequence")]
        public class PromotionSequence
        {
            [GraphQL("start_date")]
            public string startDate;
            [GraphQL("end_date")]
            public string endDate;
            [GraphQL("sequence_id")]
            public string SequenceId;
            [GraphQL("user_id")]
            public string UserId;

            public DateTime StartDate
            {
                get
                {
                    if (_startDate == DateTime.MinValue && !string.IsNullOrWhiteSpace(startDate))
                        _startDate = DateTime.Parse(startDate);
                    return _startDate;
                }
            }

            public DateTime EndDate
            {
                get
                {
                    if (_endDate == DateTime.MinValue && !string.IsNullOrWhiteSpace(endDate))
                        _endDate = DateTime.Parse(endDate);
                    return _endDate;
                }
            }

            private DateTime _startDate = DateTime.MinValue;
            private DateTime _endDate = DateTime.MinValue;
        }

        [Serializable]
        [GraphQLClass("promotion_user")]
        public class PromotionUser
        {
            [GraphQL("user_id")]
            public string UserId;
        }
    }
}
