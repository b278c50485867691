/*
 * Serializable word quiz content: title, description, item strings, ids and result messages. It is
 * stored as indented JSON through Unity's JsonUtility, either in a string or in a file.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace DragDrop.WordQuizScripts
{
	[System.Serializable]
	public class WordQuizData
	{
		public string title = "title";
		public string description = "description";
		public List<string> items = new List<string>();
		
		public string document_id;

		public string success_id;

		public string incorrect_message = "INCORRECT : Vous ferez mieux la prochaine fois ! N'hésitez pas à comparer vos réponses avec la correction.";
		public string correct_message = "Vous avez répondu juste ! Félicitations !";

		public void SaveToPath(string path)
		{
			var json = JsonUtility.ToJson(this, true);
			// A bare file name gives an empty directory name, so no folder is created. Otherwise
			// any missing folder is created before writing.
			if(Path.GetDirectoryName(path) != "" && !Directory.Exists(Path.GetDirectoryName(path)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
			}
			// File.Create overwrites an existing file at the path.
			using (var fileStream = File.Create(path))
			{
				using (var writer = new StreamWriter(fileStream))
				{
					writer.Write(json);
				}
			}
		}

		public string Save()
		{
			return JsonUtility.ToJson(this,true);
		}

		public static WordQuizData LoadFromPath(string path)
		{
			using (var fileStream = File.OpenRead(path))
			{
				using (var reader = new StreamReader(fileStream))
				{
					// The whole file is read as one JSON document.
					return JsonUtility.FromJson<WordQuizData>(reader.ReadToEnd());
				}
			}
		}

		public static WordQuizData Load(string json)
		{
			return JsonUtility.FromJson<WordQuizData>(json);
		}

	}
}
