// Stand-in for Paroxe's PDF Renderer package: a document reads its page count from the PDF file
// itself and renders blank pages of the page's size.
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;

namespace Paroxe.PdfRenderer.WebGL
{
    /// <summary>An operation that finishes on the frame loop.</summary>
    public class PDFJS_Promise<T>
    {
        public bool HasFinished { get; internal set; }
        public bool HasSucceeded { get; internal set; }
        public T Result { get; internal set; }
    }
}

namespace Paroxe.PdfRenderer
{
    using Paroxe.PdfRenderer.WebGL;

    public class PDFPage
    {
        internal readonly PDFDocument document;
        internal readonly int index;
        internal PDFPage(PDFDocument document, int index) { this.document = document; this.index = index; }
        /// <summary>An A4 page at 72 dpi, times the scale.</summary>
        public Vector2 GetPageSize(float scale = 1) => new Vector2(595 * scale, 842 * scale);
    }

    public class PDFDocument
    {
        readonly int pageCount;
        internal PDFDocument(byte[] data)
        {
            string text = Encoding.Latin1.GetString(data);
            // Pages are counted by matching page objects in the raw bytes, so pages kept inside
            // compressed object streams are not counted, unlike the real renderer, which parses
            // the file.
            pageCount = Regex.Matches(text, @"/Type\s*/Page(?![s\w])").Count;
        }
        public bool IsValid => pageCount > 0;
        public int GetPageCount() => pageCount;

        public static PDFJS_Promise<PDFDocument> LoadDocumentFromUrlAsync(string url)
        {
            var promise = new PDFJS_Promise<PDFDocument>();
            var ctx = System.Threading.SynchronizationContext.Current;
            Task.Run(() => url.StartsWith("http") ? Devices.Http.GetByteArrayAsync(url) : Task.FromResult(System.IO.File.ReadAllBytes(url)))
                .ContinueWith(t => ctx.Post(_ =>
                {
                    if (!t.IsFaulted)
                    {
                        var doc = new PDFDocument(t.Result);
                        promise.HasSucceeded = doc.IsValid;
                        promise.Result = doc.IsValid ? doc : null;
                    }
                    else Debug.LogError("PDF download failed: " + t.Exception.GetBaseException().Message);
                    promise.HasFinished = true;
                }, null));
            return promise;
        }

        public PDFJS_Promise<PDFPage> GetPageAsync(int index) => new PDFJS_Promise<PDFPage>
        {
            HasFinished = true,
            HasSucceeded = index >= 0 && index < pageCount,
            Result = index >= 0 && index < pageCount ? new PDFPage(this, index) : null
        };
    }

    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height) =>
            new Texture2D(width, height) { name = "page " + (page.index + 1) };
    }
}
