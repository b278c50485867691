using System;

namespace Veldador.Modele.MiniGame
{
	[Serializable] // Permet d'afficher les propriétés dans l'inspecteur
	public class VocabularyFormat
	{
		public string id; // id
		public string preset;
		public string image_url; // image_url
        public string dropzone_url;
		public VocabularyWordFormat[] words; // words
		public int preparation_time; // preparation_time
		public int playing_time; // playing_time
		public string title; // title
		public string preparation_text; // preparation_text
		public string playing_text; // playing_text
		public string success_message; // success_message
		public string failure_message; // failure_message
		public string document; // document
		public string document_id;
		public string success_id;
        
	}

	[Serializable]
	public class VocabularyWordFormat
	{
		public string word; // word
		public string definition; // definition
	}
}
