/*
 * Tracks a set of conditions. Done drops each predicate that is null or returns true, scanning
 * backward so removals do not skip entries, and reports true once none remain. Null additions are
 * ignored, so an empty set is done at once.
 */
using System;
using System.Collections.Generic;

namespace Veldador.Tools
{
    public class Predicats
    {
        private List<Func<bool>> PredicatList = new List<Func<bool>>();

        public void AddPredicat(Func<bool> predicat)
        {
            if (predicat == null)
            {
                return;
            }

            PredicatList.Add(predicat);
        }

        public bool Done()
        {
            for(int i = PredicatList.Count - 1; i >= 0; i--)
            {
                var predicat = PredicatList[i];
                if (predicat == null || predicat())
                {
                    PredicatList.RemoveAt(i);
                }
            }
            
            return PredicatList.Count == 0;
        }
    }
}
