/*
 * Serializable session description. Its times and duration are long values, and it holds timer
 * messages for the start, during the session and at the end. DRPPlayed returns true whatever the
 * value of started.
 */
using System;
using UnityEngine;

namespace Veldador.Modele
{
    [Serializable]
    public class SessionFormat
    {
        public string title = "No title yet";

        public long start;
        public long end;
        public long datetime;
        public int level;
        public string session_id;
        public int session_number;
        public int session_total;
        public long duration;

        public SessionTimerMessageFormat starting_message;
        public SessionTimerMessageFormat[] messages;
        public SessionTimerMessageFormat ending_message;

        public int mes_per_session;
        public bool session_done;
        public long time_left;
        public bool is_block;

        // DRP Player
        public bool started;
        public bool DRPPlayed() => true;
    }

    [Serializable]
    public class SessionTimerMessageFormat
    {
        public string notification;
        public string message;
        public long time;
    }
}
