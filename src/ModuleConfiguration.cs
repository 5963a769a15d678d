/*
 * Registers book module 25 with the host and answers its search queries by calling a native search
 * server through P/Invoke. Book23BooksManager wraps the native exports as overrides of the common
 * books manager. ModuleConfiguration owns one of those managers and tracks whether the server is
 * running. GetSearchHits starts the server on demand, runs the native search, and walks the result
 * cursor until it reports no more items. Each result becomes a SearchHit with a typed description
 * and a rebuilt link. Two special queries, "$reinit$" and "$reindex$", restart the server or open
 * the rebuild-index dialog instead of searching.
 */
using Books.Common;
using PluginBase;
using eMPendium.Common;
using System;
using System.Runtime.InteropServices;
using Books.Common.HelperClasses;
using CommonModule;
using System.Collections.Generic;
using Books.Common.Configuration;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Xml.Linq;

namespace Book25Module
{
    /// <summary>
    /// Forwards each IBooksManager operation to the matching server_dll export, so callers can use
    /// the base-class API without knowing the native entry points.
    /// </summary>
    public class Book23BooksManager : CommonBooksManager
    {
        /// <summary>
        /// Every server_dll import uses ANSI marshalling, so string arguments such as the search
        /// phrase cross as single-byte strings.
        /// </summary>
        [DllImport("server_dll", EntryPoint = "EndServer", CharSet = CharSet.Ansi)]
        static extern bool EndServer();

        [DllImport("server_dll", EntryPoint = "GetNextChapterParentID", CharSet = CharSet.Ansi)]
        static extern bool GetNextChapterParentID(ref int position, ref uint ID);

        [DllImport("server_dll", EntryPoint = "GetNextChapterItem", CharSet = CharSet.Ansi)]
        static extern bool GetNextChapterItem(int parentID, ref int pos, ref ChapterInfo chapter);

        [DllImport("server_dll", EntryPoint = "GetNextTable", CharSet = CharSet.Ansi)]
        static extern bool GetNextTable(ref int pos, ref MultimediaInfo info);

        [DllImport("server_dll", EntryPoint = "GetNextPicture", CharSet = CharSet.Ansi)]
        static extern bool GetNextPicture(ref int pos, ref MultimediaInfo info);

        [DllImport("server_dll", EntryPoint = "GetNextMovie", CharSet = CharSet.Ansi)]
        static extern bool GetNextMovie(ref int pos, ref MultimediaInfo info);

        [DllImport("server_dll", EntryPoint = "GetNextChapterHistory", CharSet = CharSet.Ansi)]
        static extern bool GetNextChapterHistory(ref int pos, string chapter, ref uint time);

        [DllImport("server_dll", EntryPoint = "SetBrowserWidth", CharSet = CharSet.Ansi)]
        static extern void SetBrowserWidth(int width);

        [DllImport("server_dll", EntryPoint = "SetBrowserHeight", CharSet = CharSet.Ansi)]
        static extern void SetBrowserHeight(int height);

        [DllImport("server_dll", EntryPoint = "BookSearch", CharSet = CharSet.Ansi)]
        static extern bool BookSearch(string strPhrase, ref bool needReindex);

        [DllImport("server_dll", EntryPoint = "GetNextBookSearchResult", CharSet = CharSet.Ansi)]
        static extern bool GetNextBookSearchResult(ref int position, ref BookSearchResult result);

        [DllImport("server_dll", EntryPoint = "DeleteBookSearchResults", CharSet = CharSet.Ansi)]
        static extern void DeleteBookSearchResults();


        [DllImport("server_dll", EntryPoint = "RebuildIndex", CharSet = CharSet.Ansi)]
        static extern void RebuildIndex();

        [DllImport("server_dll", EntryPoint = "BreakIndexing", CharSet = CharSet.Ansi)]
        static extern void BreakIndexing();

        [DllImport("update.dll", EntryPoint = "GetbooksUpdate", CharSet = CharSet.Ansi)]
        private static extern void GetbooksUpdate(ref CommonModule.SCryptoDate update);

        [DllImport("update.dll", EntryPoint = "GetInternaRev", CharSet = CharSet.Ansi)]
        private static extern void GetInternaRev(ref CommonModule.SCryptoDate rev, ref CommonModule.SCryptoDate validTo);


        [DllImport("server_dll", EntryPoint = "GetIndexingProgress", CharSet = CharSet.Ansi)]
        static extern bool GetIndexingProgress(ref int type, ref int position, ref int maxPosition);

        [DllImport("wininet.dll", SetLastError = true)]
        extern static IntPtr FindFirstUrlCacheEntry(
            string lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo,
            out uint lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        static extern Int64 FindNextUrlCacheEntry(
            IntPtr hEnumHandle,
            IntPtr lpNextCacheEntryInfo,
            out uint lpdwNextCacheEntryInfoBufferSize);

        [DllImport("wininet.dll", SetLastError = true)]
        static extern Int64 FindCloseUrlCache(IntPtr hEnumHandle);

        [DllImport("wininet.dll", SetLastError = true)]
        extern static Int64 DeleteUrlCacheEntry(
         string lpszUrlName);

        #region IBooksManager Members
        /// <summary>
        /// Returns the native result unchanged; endServer below treats true as "server stopped" and
        /// stores the negation in _serverIsStarted.
        /// </summary>
        public override bool BEndServer()
        {
            return EndServer();
        }

        /// <summary>
        /// Cursor pattern shared with the other GetNext calls: the caller passes position in, the
        /// native side advances it and fills the out value, and false means the sequence is
        /// exhausted.
        /// </summary>
        public override bool BGetNextChapterParentID(ref int position, ref uint ID)
        {
            return GetNextChapterParentID(ref position, ref ID);
        }

        /// <summary>
        /// needReindex is set by the native side and tells the caller the index is stale;
        /// GetSearchHits turns it into a "$reindex$" header hit.
        /// </summary>
        public override bool BBookSearch(string strPhrase, ref bool needReindex)
        {
            return BookSearch(strPhrase, ref needReindex);
        }

        public override bool BGetNextBookSearchResult(ref int position, ref BookSearchResult result)
        {
            return GetNextBookSearchResult(ref position, ref result);
        }

        public override void BDeleteBookSearchResults()
        {
            DeleteBookSearchResults();
        }

        public override void BRebuildIndex()
        {
            RebuildIndex();
        }

        /// <summary>
        /// Reports indexing progress as a type code plus position and maxPosition, so a caller can
        /// compute a fraction such as 40 of 200.
        /// </summary>
        public override bool BGetIndexingProgress(ref int type, ref int position, ref int maxPosition)
        {
            return GetIndexingProgress(ref type, ref position, ref maxPosition);
        }

        public override void BBreakIndexing()
        {
            BreakIndexing();
        }

        /// <summary>
        /// Reads the static ModuleConfiguration.BOOKID (25), so the manager and the configuration
        /// always report the same id.
        /// </summary>
        public override int BOOKID
        {
            get
            {
                return ModuleConfiguration.BOOKID;
            }
        }

        public override string AssemblyName
        {
            get
            {
                return ModuleConfiguration._name;
            }
        }

        /// <summary>
        /// Fixed prefix "B25." used by the base manager as the first-page identifier for this book.
        /// </summary>
        public override string FIRST_PAGE
        {
            get
            {
                return "B25.";
            }
        }
        #endregion
    }

    /// <summary>
    /// Module descriptor the host uses for icons, ordering and licence, and the entry point for
    /// searching this book.
    /// </summary>
    public class ModuleConfiguration : AssemblyConfiguration
    {
        public static string _name = "Pediatria";

        /// <summary>
        /// Besides being cleared after each search, this static list is the lock object, so
        /// GetSearchHits calls are serialized across every instance of the class.
        /// </summary>
        private static List<SearchHit> _staticResults = new List<SearchHit>();
        public static int BOOKID = 25;

        /// <summary>
        /// Written only by startServer and endServer on worker threads; startThread waits for those
        /// threads to stop before callers read the value.
        /// </summary>
        private bool _serverIsStarted;
        private MainModule mainModule;
        private string _bookName;
        private Book23BooksManager _commonBooksManager;
        /// <summary>
        /// Maximum number of title characters kept in a hit description before ".." is appended.
        /// </summary>
        private int MAX_DESC_LEN = 128;

        /// <summary>
        /// Sets the inherited descriptor fields, hides the module from the main menu, and creates
        /// the native manager once for the instance's lifetime.
        /// </summary>
        public ModuleConfiguration()
        {
            _assemblyName = _name;
            _isBookModule = true;
            _largeIcon = Images.book25_32;
            _smallIcon = Images.book25_16;
            _extraLargeIcon = Images.book25_32;
            _bookName = "Pediatria";
            _description = "„Pediatria w pytaniach i odpowiedziach”";
            _orderNr = 25;
            _moduleId = BOOKID;
            _showInMainMenu = false;
            _commonBooksManager = new Book23BooksManager();
        }

        /// <summary>
        /// No main panel is provided; the module is reached only through search.
        /// </summary>
        public override BookMainPanel GetMainModule()
        {
            return null;
        }

        public override string GetLicenceString()
        {
            return Constants.license;
        }

        public override unsafe List<SearchHit> GetSearchHits(string query)
        {
            List<SearchHit> results = new List<SearchHit>();

            lock (_staticResults)
            {
                // "$reinit$" stops and restarts the server one after the other, because each
                // startThread call blocks until its thread ends, and then returns an empty list.
                if (query.Equals("$reinit$"))
                {
                    startThread(endServer);
                    startThread(startServer);
                    return results;
                }

                // Lazy start: the first query launches the server, and the next check sees the
                // updated flag because startThread has already waited for the thread to finish.
                if (!_serverIsStarted)
                {
                    startThread(startServer);
                }

                if (_serverIsStarted)
                {
                    if (query.Length > 0)
                    {
                        try
                        {
                            // The shared native lock keeps this search sequence from interleaving
                            // with other code that also holds NativeMethods.SynchronisationObject
                            // around server calls.
                            lock (NativeMethods.SynchronisationObject)
                            {
                                if (query.Equals("$reindex$"))
                                {
                                    // The rebuild dialog runs modally while both locks are held,
                                    // so no search can start until it closes.
                                    new RebuildIndexDialog(_commonBooksManager).ShowDialog();
                                }
                                else
                                {
                                    bool needReindex = false;
                                    if (_commonBooksManager.BBookSearch(query, ref needReindex))
                                    {
                                        if (needReindex)
                                        {
                                            results.Add(SearchHit.CreateHeaderHit("$reindex$", 0));
                                        }

                                        BookSearchResult result = new BookSearchResult();
                                        // The cursor starts at -1 so the native side returns the
                                        // first result on the first call.
                                        int position = -1;
                                        while (_commonBooksManager.BGetNextBookSearchResult(ref position, ref result))
                                        {
                                            string url = new string(result.UrlPtr);
                                            string title = new string(result.TitlePtr);

                                            InternaTypes.ContentType contentType = InternaTypes.ContentType.Movie;
                                            // The "mov" replacement runs before classification so
                                            // movie links match the Movie resource text; a URL
                                            // that matches none of the checks keeps the Movie
                                            // default.
                                            url = url.Replace("mov", CommonModule.Properties.Resources.Movie);
                                            if (url.Contains(CommonModule.Properties.Resources.Chapter))
                                            {
                                                contentType = InternaTypes.ContentType.Chapter;
                                            }
                                            else if (url.Contains(CommonModule.Properties.Resources.Table))
                                            {
                                                contentType = InternaTypes.ContentType.Table;
                                            }
                                            else if (url.Contains(CommonModule.Properties.Resources.Image))
                                            {
                                                contentType = InternaTypes.ContentType.Image;
                                            }
                                            else if (url.Contains(CommonModule.Properties.Resources.Movie))
                                            {
                                                contentType = InternaTypes.ContentType.Movie;
                                            }

                                            string description = EnumDescription.GetDescription(contentType);
                                            // For chapters, the text after the first dot is
                                            // appended; for example, URL "a.3.2" adds " 3.2" to
                                            // the description.
                                            if (contentType == InternaTypes.ContentType.Chapter)
                                            {
                                                int dotIndex = url.IndexOf(".");
                                                description += " " + url.Substring(dotIndex + 1, url.Length - dotIndex - 1);
                                            }

                                            // When the title has a space, the text from that space
                                            // onward is kept, including the space; for example,
                                            // "12 Fever" becomes " Fever".
                                            int spaceIndex = title.IndexOf(" ");
                                            string text;
                                            if (spaceIndex > -1 && url.Length > 4)
                                            {
                                                text = title.Substring(spaceIndex, title.Length - spaceIndex);
                                            }
                                            else
                                            {
                                                text = title;
                                            }

                                            // Titles longer than MAX_DESC_LEN are cut to 128
                                            // characters plus ".."; a 200-character title
                                            // contributes 130.
                                            description += text.Length > MAX_DESC_LEN ? text.Substring(0, MAX_DESC_LEN) + ".." : text;

                                            // Each "/" becomes "/?", so for example "x/y" turns
                                            // into the MpInterna resource text followed by
                                            // "//x/?y", and "&" plus the original query is then
                                            // appended.
                                            url = CommonModule.Properties.Resources.MpInterna + "//" + url.Replace("/", "/?");
                                            url = url + "&" + query;

                                            // The cursor has already advanced, so position-1 and
                                            // position bracket the result just read.
                                            results.Add(new SearchHit(description, url, "", position - 1, position, -1));
                                        }

                                        // Frees the native result set only after the cursor has
                                        // been drained; this runs only when BookSearch succeeded.
                                        _commonBooksManager.BDeleteBookSearchResults();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure becomes an error hit in the returned list rather than
                            // propagating to the host, and hits collected before the failure are
                            // kept.
                            results.Add(SearchHit.CreateErrorHit(ex.Message));
                        }
                    }
                }
                else
                {
                    // Reached when startServer could not bring the server up, and returns a single
                    // error hit.
                    results.Clear();
                    results.Add(SearchHit.CreateErrorHit("Nie można odnaleźć bazy Pediatrii."));
                }

                _staticResults.Clear();
            }

            return results;
        }

        /// <summary>
        /// Runs the action on a fresh MTA thread and blocks the caller while pumping UI messages
        /// every 10 ms, so the window stays responsive during native start or stop.
        /// </summary>
        private void startThread(Action action)
        {
            Thread thread = new Thread(new ThreadStart(action));
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            while (thread.ThreadState != System.Threading.ThreadState.Stopped)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void startServer()
        {
            // Uses the base class's synchronized initialisation, and the flag records whether it
            // succeeded.
            _serverIsStarted = CommonBooksManager.SynchronizedInitServer();
        }

        private void endServer()
        {
            // A true result from EndServer means the server stopped, so the flag becomes false.
            _serverIsStarted = !_commonBooksManager.BEndServer();
        }

        public static string GetName()
        {
            return _name;
        }

        /// <summary>
        /// No template schema is supplied for this module.
        /// </summary>
        public override XElement GetTemplateSchema()
        {
            return null;
        }
    }
}
