/*
 * JSON shapes for MES progress, read with Unity's JsonUtility. MESArrayFormat wraps the records in
 * a mesArray field, because JsonUtility cannot parse a bare top-level array. Successes is a plain
 * key/value pair.
 */
using System;
using UnityEngine;

namespace Veldador.Modele
{
    [Serializable]
    public class Successes
    {
        public string key;
        public string value;
    }

    [Serializable]
    public class MESArrayFormat
    {
        public UserMESFormat[] mesArray;

        /// <summary>
        /// Returns null when the array is missing or the index is past the end; for example, index
        /// 3 on a 3-element array gives null. A negative index still throws.
        /// </summary>
        public UserMESFormat this[int index]
        {
            get
            {
                if (mesArray == null || index >= mesArray.Length)
                    return null;
                return mesArray[index];
            }
        }

        public static MESArrayFormat CreateFromJSON(string jsonString)
        => JsonUtility.FromJson<MESArrayFormat>(jsonString);

        /// <summary>
        /// Returns the first record whose mes_id matches. Otherwise it returns a new placeholder
        /// record with a fixed title and description and zero counts, so callers never get null.
        /// Unlike the indexer, this needs mesArray to be non-null.
        /// </summary>
        public UserMESFormat FindById(string MESID)
        {
            for (int i = 0; i < mesArray.Length; i++)
                if (MESID == mesArray[i].mes_id)
                    return mesArray[i];
            return new UserMESFormat { title = "MES introuvable", description = "Veuillez contacter un formateur ou administrateur pour remonter le problème" };
        }
    }

    [Serializable]
    public class UserMESFormat
    {
        public string mes_id;
        public string title;
        public string description;
        public int success_total;
        public int success_done;

        public static UserMESFormat CreateFromJSON(string jsonString)
        => JsonUtility.FromJson<UserMESFormat>(jsonString);

        public override string ToString() => "\nsuccess_total :\t" + success_total + "\nsuccess_done :\t" + success_done +
        "\ndescription :\t" + description + "\ntitle :\t" + title + "\nmes_id :\t" + mes_id;
    }
}
