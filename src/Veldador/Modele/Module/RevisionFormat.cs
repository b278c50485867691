/*
 * Serializable record pairing a level and a session id with revision ids.
 */
using System;

namespace Veldador.Modele.Module
{
    [Serializable]
    public class RevisionFormat
    {
        public int level;
        public string session_id;
        public string[] revisions;
    }
}
