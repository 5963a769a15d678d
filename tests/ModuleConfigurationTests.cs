/*
 * Runs ModuleConfiguration searches against the book on disk and compares each hit, flattened to
 * description, tab and URL, with fixed strings. Two tests first send the special query $reinit$,
 * which must give no hits. After that, a plain query can answer with a $reindex$ header line. The
 * last test calls the books manager directly.
 */
using Book25Module;
using Books.Common;
using PluginBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Book25Module.Tests
{
    // One class: the book server's state is shared by all the tests.
    public class ModuleConfigurationTests
    {
        /// <summary>
        /// An empty URL, as on header and error hits, leaves a trailing tab.
        /// </summary>
        private static string[] Hits(ModuleConfiguration module, string query)
        {
            return module.GetSearchHits(query).Select(hit => hit.Description + "\t" + hit.Url).ToArray();
        }

        [Fact]
        public void SearchGivesEveryContentTypeAfterReindexHeader()
        {
            ModuleConfiguration module = new ModuleConfiguration();
            // After $reinit$ and the empty query, paracetamol gives the $reindex$ header ahead of
            // its hits.
            Assert.Empty(Hits(module, "$reinit$"));
            Assert.Empty(Hits(module, ""));
            // One hit per content type, in the order chapter, table, image, movie, each URL ending
            // with the query after &.
            Assert.Equal(new[]
            {
                "$reindex$\t",
                "Rozdział 1.1 Gorączka u dzieci\tmpinterna://rozdzial/?B25.1.1&paracetamol",
                "Tabela Dawkowanie leków przeciwgorączkowych\tmpinterna://tabela/?B25.T1&paracetamol",
                "Rycina Pomiar temperatury w odbycie\tmpinterna://rycina/?B25.R1&paracetamol",
                "Film Podanie czopka\tmpinterna://film/?B25.M1&paracetamol"
            }, Hits(module, "paracetamol"));
        }

        [Fact]
        public void ReindexMakesSearchIgnoreLetterCase()
        {
            ModuleConfiguration module = new ModuleConfiguration();
            Hits(module, "$reinit$");
            // Right after $reinit$, an uppercase query gets only the header.
            Assert.Equal(new[] { "$reindex$\t" }, Hits(module, "PARACETAMOL"));
            Assert.Empty(Hits(module, "$reindex$"));
            // Once $reindex$ has been sent, the same query finds four hits, and the URL keeps the
            // query's case.
            string[] hits = Hits(module, "PARACETAMOL");
            Assert.Equal(4, hits.Length);
            Assert.Equal("Rozdział 1.1 Gorączka u dzieci\tmpinterna://rozdzial/?B25.1.1&PARACETAMOL", hits[0]);
        }

        [Fact]
        public void LongTitleIsCut()
        {
            string title = " Postępowanie z noworodkiem urodzonym przedwcześnie przed 32. tygodniem ciąży w pierwszych godzinach życia na sali porodowej i w czasie transportu";
            // The title runs past 128 characters, so the hit keeps its first 128, leading space
            // included, plus two dots.
            Assert.Contains("Rozdział 3.1" + title.Substring(0, 128) + "..\tmpinterna://rozdzial/?B25.3.1&noworodkiem",
                Hits(new ModuleConfiguration(), "noworodkiem"));
        }

        [Fact]
        public void MissingBookGivesErrorHit()
        {
            string directory = Environment.CurrentDirectory;
            // In the temp folder the book is not found, so one error hit with an empty URL is
            // expected.
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                Assert.Equal(new[] { "Nie można odnaleźć bazy Pediatrii.\t" }, Hits(new ModuleConfiguration(), "paracetamol"));
            }
            finally
            {
                // The current directory is process-wide, so it is restored even when the assertion
                // fails.
                Environment.CurrentDirectory = directory;
            }
        }

        [Fact]
        public void ParentChapterIdsComeOnceInBookOrder()
        {
            Assert.True(CommonBooksManager.SynchronizedInitServer());
            Book23BooksManager manager = new Book23BooksManager();
            List<uint> ids = new List<uint>();
            // Starting from -1, the loop gathers IDs until the call returns false; 1, 2 and 3 must
            // each come once, in that order.
            int position = -1;
            uint id = 0;
            while (manager.BGetNextChapterParentID(ref position, ref id))
            {
                ids.Add(id);
            }

            Assert.Equal(new uint[] { 1, 2, 3 }, ids);
        }
    }
}
