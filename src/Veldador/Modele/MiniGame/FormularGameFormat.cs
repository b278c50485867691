/*
 * Serializable shapes for a form mini-game: a titled form with instructions, question/answer
 * fields, and the ids of a success and a document.
 */
using System;

namespace Veldador.Modele.MiniGame
{
    [Serializable]
    public class FormularFormat
    {
        public string id;
        public string title;
        public string instructions;
        public FormularField[] fields;
        public string success_id;
        public string document_id;
    }

    [Serializable]
    public class FormularField
    {
        public string question;
        public string answer;
    }
}
