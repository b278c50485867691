/*
 * Static helpers: text clean-up and comparison keys for display strings, file reads under
 * streaming assets, and clipboard access through an IMGUI text editor. There are also web
 * downloads wrapped in RSG promises, canvas fades and child-list building hosted on GameManager,
 * and polling bridges from promises to tasks. The regexes and the random generator are shared by
 * every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ConstrainedExecution;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Veldador.Modele;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace IXMETEC.Tools
{
    public static class Utilities
    {
        private static System.Random rng = new System.Random();

        /// <summary>
        /// \p{C} is the Unicode Other category (control, format, private-use, surrogate and
        /// unassigned characters), which includes CR and LF.
        /// </summary>
        static Regex NonPrintableRegex = new Regex(@"\p{C}+");
        static Regex DecodeEncodedNonAsciiRegex = new Regex(@"\\u(?<Value>[a-fA-F0-9]{4})");
        /// <summary>
        /// Matches whitespace runs other than CR and LF, so tabs and spaces collapse to one space
        /// while line breaks survive.
        /// </summary>
        static Regex MultipleSpacesRegex = new Regex("[^\\S\r\n]+");


        /// <summary>
        /// Swaps the single space before ? ! ; : and inside guillemets for U+00A0 so the mark
        /// cannot wrap onto a line alone; "Oui !" becomes Oui, U+00A0, !.
        /// </summary>
        public static string NonBreakableSpaces(string str)
        {
            return str
                    .Replace(" ?", "\u00A0?")
                    .Replace(" !", "\u00A0!")
                    .Replace(" ;", "\u00A0;")
                    .Replace(" :", "\u00A0:")
                    .Replace("« ", "«\u00A0")
                    .Replace(" »", "\u00A0»");
        }

        public static string ReadFile(string path, bool streamingAssets = true)
        {
            // A leading slash marks a path under the streaming assets folder. It is dropped so
            // Path.Combine does not treat the rest as rooted; other paths are read as given.
            if (streamingAssets && path[0] == '/')
            {
                path = path.Substring(1);
                path = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.streamingAssetsPath, path));
            }

            return File.ReadAllText(path);
        }

        public static string DecodeEncodedNonAsciiCharacters(string value)
        {
            return DecodeEncodedNonAsciiRegex.Replace(
                value,
                m =>
                {
                    return ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString();
                });
        }

        public static string RemoveMultipleSpaces(string str)
        {
            return MultipleSpacesRegex.Replace(str, " ");
        }

        public static string HtmlDecode(string str)
        {
            return WebUtility.HtmlDecode(str);
        }

        /// <summary>
        /// Splitting first keeps line breaks, since the \p{C} regex would strip CR and LF. The
        /// pieces are rejoined with LF alone, and a CRLF pair leaves an empty piece between them,
        /// so a CRLF b comes back as a, two LFs, b.
        /// </summary>
        public static string RemoveNonPrintableCharacters(string str)
        {
            var lines = str.Split(new[] { '\n', '\r' }).Select(line =>
                NonPrintableRegex.Replace(line, "")
            );

            return string.Join(('\n').ToString(), lines)
                    .Replace("œ", "oe")
                        .Replace("Œ", "OE");
        }

        public static string NormalizeString(string str)
        {
            // Null, empty or whitespace-only input returns an empty string before any step runs.
            if (string.IsNullOrWhiteSpace(str))
            {
                return "";
            }

            // Order matters here. Control characters are removed before escapes are decoded and
            // entities expanded, so characters produced by those steps survive. Spaces are
            // collapsed before HTML decoding, so a decoded no-break space is kept.
            str = RemoveNonPrintableCharacters(str);
            str = DecodeEncodedNonAsciiCharacters(str);
            str = RemoveMultipleSpaces(str);
            str = HtmlDecode(str);
            str = NonBreakableSpaces(str);
            // Last, literal escape text becomes real characters: backslash-n becomes a line feed,
            // backslash-quote becomes a quote, and backslash-t is removed.
            return str.Replace("\\n", "\n").Replace("\\\"", "\"").Replace("\\t", "");
        }

        /// <summary>
        /// Builds a comparison key. It optionally lower-cases the text, turns every whitespace run
        /// (line breaks included) into one space, removes \p{C}, folds lower-case French accents
        /// and the typographic apostrophe, then trims. With lower set, "  Élève" plus a line feed
        /// gives "eleve".
        /// </summary>
        public static string NormalizeStringForComparison(this string str, bool lower = false)
        {
            if (lower)
            {
                str = str.ToLower();
            }

            return (System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(str, "\\s+", " "), "\\p{C}+", ""))
                    .Replace("é", "e")
                    .Replace("è", "e")
                    .Replace("ê", "e")
                    .Replace("â", "a")
                    .Replace("à", "a")
                    .Replace("ô", "o")
                    .Replace("û", "u")
                    .Replace("ç", "c")
                    .Replace("’", "'")
                    .Trim();
        }

        public static bool CompareNormalizedStrings(string str1, string str2, bool lower = false)
        {
            // Both sides go through the same key with the same flag, so "café " matches "cafe",
            // while "Café" matches "cafe" only with lower set.
            return NormalizeStringForComparison(str1, lower) == NormalizeStringForComparison(str2, lower);
        }

        public static void ClipboardCopy(string toCopy)
        {
            // IMGUI's TextEditor gives access to the system clipboard; all of its text is selected
            // and copied.
            TextEditor t = new TextEditor();
            t.text = toCopy;
            t.SelectAll();
            t.Copy();
        }

        public static string ClipboardPaste()
        {
            TextEditor t = new TextEditor();
            // Selecting all in the new, empty editor makes Paste replace nothing, leaving exactly
            // the clipboard contents in text.
            t.SelectAll();
            t.Paste();
            return t.text;
        }

        public static string EncodeUri(string str)
        {
            // Only & and + are escaped, to %26 and %2B, so these characters survive inside a query
            // string value; everything else passes unchanged.
            return str
                    .Replace("&", System.Uri.EscapeDataString("&"))
                    .Replace("+", System.Uri.EscapeDataString("+"));
        }

        public static Promise<string> HTTPGetRawText(string url)
        {
            Promise<string> promise = new Promise<string>();
            var request = UnityWebRequest.Get(url);

            // Only a network-level failure rejects; a reply with an HTTP error status still
            // resolves with its body text.
            request.SendWebRequest().completed += (UnityEngine.AsyncOperation asyncOpe) =>
            {
                if (request.isNetworkError)
                {
                    promise.Reject(new Exception(request.error));
                }
                else
                {
                    promise.Resolve(request.downloadHandler.text);
                }
            };

            return promise;
        }

        public static Promise<AudioClip> HTTPGetAudioClip(string url)
        {
            Promise<AudioClip> promise = new Promise<AudioClip>();

            // URLs beginning with http are downloaded, and the type comes from the lower-cased
            // extension, so .MP3 maps to MPEG; anything else is loaded as a Resources path.
            if (url.StartsWith("http"))
            {
                AudioType at;
                switch (Path.GetExtension(url).ToLower())
                {
                    case ".mp3": at = AudioType.MPEG; break;
                    case ".ogg": at = AudioType.OGGVORBIS; break;
                    case ".wav": at = AudioType.WAV; break;
                    default: at = AudioType.UNKNOWN; break;
                }

                var uwr = UnityWebRequestMultimedia.GetAudioClip(url, at);
                ((DownloadHandlerAudioClip)uwr.downloadHandler).streamAudio = true;

                uwr.SendWebRequest().completed += (_) =>
                {
                    if (uwr.isNetworkError || uwr.isHttpError)
                    {
                        promise.Reject(new Exception(uwr.error));
                    }
                    else
                    {
                        if(!uwr.isDone){
                            promise.Reject(new Exception("Audio Clip download didn't finished"));
                        }else{
                            promise.Resolve(((DownloadHandlerAudioClip)uwr.downloadHandler).audioClip);
                        }
                    }
                };
            }
            else
            {
                async void Load()
                {
                    // The load waits at least a millisecond, so the promise is returned pending.
                    // The continuation resumes through Unity's synchronization context on the main
                    // thread, and a path with no clip resolves with null.
                    await Task.Delay(1);
                    promise.Resolve(Resources.Load<AudioClip>(url));
                }

                Load();
            }

            return promise;
        }

        public static string StripHTML(string source)
        {
            char[] array = new char[source.Length];
            int arrayIndex = 0;
            bool inside = false;

            for (int i = 0; i < source.Length; i++)
            {
                char let = source[i];
                // Every '<' starts a skipped span that ends at the next '>', and both brackets are
                // dropped: "a<b>c</b>d" gives "acd". A '<' with no later '>' drops the rest of the
                // text.
                if (let == '<')
                {
                    inside = true;
                    continue;
                }
                if (let == '>')
                {
                    inside = false;
                    continue;
                }
                if (!inside)
                {
                    array[arrayIndex] = let;
                    arrayIndex++;
                }
            }
            return new string(array, 0, arrayIndex);
        }

        public static string ReadStreamingAssets(string filename)
        {
            if (filename.Substring(0, 1) != "/")
            {
                filename = "/" + filename;
            }
            filename = System.IO.Path.GetFullPath(Application.streamingAssetsPath + filename);

            if (File.Exists(filename))
            {
                return File.ReadAllText(filename);
            }

            // A missing file gives null, where ReadFile would throw.
            return null;
        }

        public static void Shuffle<T>(ref List<T> list)
        {
            // Sorting by a fresh random key per element yields a shuffled copy. The ref parameter
            // is reassigned to it, so other references to the original list keep the old order.
            list = list.OrderBy(a => rng.NextDouble()).ToList();
        }

        public static void ShowCanvas(CanvasGroup canvasGroup, float fadingTime = 1)
        {
            // A static class cannot host coroutines, so the fade runs on GameManager.Instance.
            GameManager.Instance.StartCoroutine(ShowCanvas_Coroutine(canvasGroup, fadingTime));
        }

        public static void HideCanvas(CanvasGroup canvasGroup, float fadingTime = 1)
        {
            GameManager.Instance.StartCoroutine(ShowCanvas_Coroutine(canvasGroup, fadingTime, -1));
        }

        /// <summary>
        /// Coroutine pour gérer l'apparition / disparition fluide lentement d'une UI
        /// </summary>
        private static IEnumerator ShowCanvas_Coroutine(CanvasGroup canvasGroup, float fadingTime, int direction = 1)
        {
            // Showing turns raycast blocking on at the start, while hiding turns it off only at
            // the end, so the canvas catches input for the whole fade-out.
            if (direction == 1)
            {
                canvasGroup.blocksRaycasts = true;
            }
            // (1 + direction) / 2 is integer math: the target is 1 when showing and 0 when hiding.
            // Multiplying by direction flips the test, so the loop runs while alpha < 1 or alpha > 0. A
            // full fade lasts fadingTime seconds and starts from the current alpha.
            while (direction * canvasGroup.alpha < (1 + direction) / 2)
            {
                // Each frame moves alpha by deltaTime / fadingTime: with fadingTime 0.5 and 0.02 s
                // frames, that is 0.04 per frame, or 25 frames for a full fade. A fadingTime of 0
                // makes the step infinite, so the clamp lands on the target in the first frame.
                canvasGroup.alpha += Time.deltaTime * direction / (fadingTime);

                //C'est un peu brut comme calcul mais ça fait très bien le truc
                if (canvasGroup.alpha * direction > (1 + direction) / 2)
                {
                    canvasGroup.alpha = (1 + direction) / 2;
                }
                yield return 0;
            }
            if (direction == -1)
            {
                canvasGroup.blocksRaycasts = false;
            }
        }

        public static void LoadImageFromMedia(string media_id, Image img)
        {
            VeldadorMedia.Get(media_id).Then(media =>
            {
                GameManager.Instance.StartCoroutine(LoadImage(media.FullPath, img));
            });
        }

        public static IEnumerator LoadImage(string url, Image img)
        {
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
                Debug.LogError(request.error);
            else
            {
                Texture2D myTexture = DownloadHandlerTexture.GetContent(request);
                // The sprite covers the whole texture with its pivot at the centre. The image is
                // enabled only once a sprite is ready, and a failed request only logs.
                Sprite mySprite = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), new Vector2(0.5f, 0.5f));
                img.enabled = true;
                img.sprite = mySprite;
            }
        }

        /// <summary>
        /// Turns the template's parent into a list of count items. Children from index firstElement
        /// on are reused in order, missing ones are cloned from the template, and onCreate gets
        /// each index and Transform. Children past count + firstElement are then destroyed, except
        /// the template, which is deactivated. Example: with children [header, template, clone],
        /// firstElement 1 and count 3, the template and the clone serve items 0 and 1, a new clone
        /// serves item 2, and nothing is removed.
        /// </summary>
        public static void InstantiateFromTemplate(Transform template, int count, Action<int, Transform> onCreate, int firstElement = 0)
        {
            Transform parent = template.parent;
            if (count > 0)
            {
                template.gameObject.SetActive(true);
            }

            // INSTANCIATE NEEDED GAMEOBJECT
            for (int i = 0; i < count; i++)
            {
                Transform instance;
                if (parent.childCount > i + firstElement)
                {
                    //L'objet existe déjà
                    instance = parent.GetChild(i + firstElement);
                }
                else
                {
                    //L'objet n'existe pas
                    instance = MonoBehaviour.Instantiate(template, parent);
                }
                onCreate(i, instance);
            }

            // DESTROY OR DESACTIVATE UNECESSARY GAMEOBJECTS
            for (int i = parent.childCount - 1; i >= count + firstElement; i--)
            {
                Transform instance = parent.GetChild(i);
                if (instance == template)
                {
                    instance.gameObject.SetActive(false);
                    continue;
                }
                GameObject.Destroy(instance.gameObject);
            }
        }

        /// <summary>
        /// Same reuse and trimming as the Transform version, but items are handed over as component
        /// T. A reused child without T reaches onCreate as null, since GetComponent returns null.
        /// </summary>
        public static void InstantiateFromTemplate<T>(T template, int count, Action<int, T> onCreate, int firstElement = 0) where T : MonoBehaviour
        {
            Transform parent = template.transform.parent;
			if (count > 0)
			{
				template.gameObject.SetActive(true);
			}

			// INSTANCIATE NEEDED GAMEOBJECT
			for (int i = 0; i < count; i++)
            {
                T instance;
                if (parent.childCount > i + firstElement)
                {
                    //L'objet existe déjà
                    instance = parent.GetChild(i + firstElement).GetComponent<T>();
                }
                else
                {
                    //L'objet n'existe pas
                    instance = MonoBehaviour.Instantiate(template, parent);
                }
                onCreate(i, instance);
            }

            // DESTROY OR DESACTIVATE UNECESSARY GAMEOBJECTS
            for (int i = parent.childCount - 1; i >= count + firstElement; i--)
            {
                Transform instance = parent.GetChild(i);
                if (instance == template.transform)
                {
                    instance.gameObject.SetActive(false);
                    continue;
                }
                GameObject.Destroy(instance.gameObject);
            }
        }

        /// <summary>
        /// Bridges an RSG promise to a Task by polling a flag every 50 ms, so completion is noticed
        /// up to 50 ms late. Rejection also ends the wait and its exception is discarded.
        /// </summary>
        public static async Task AwaitPromise(Promise promise)
        {
            bool resolved = false;
            promise.Then(() => resolved = true);
            promise.Catch((_) => resolved = true);
            while (!resolved)
            {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Same polling; on rejection it returns default(T), which is null for a reference type.
        /// </summary>
        public static async Task<T> AwaitPromise<T>(Promise<T> promise)
        {
            bool resolved = false;
            T res = default(T);
            promise.Then((r) =>
            {
                resolved = true;
                res = r;
            });
            promise.Catch((_) => resolved = true);
            while (!resolved)
            {
                await Task.Delay(50);
            }
            return res;
        }

    }
}
