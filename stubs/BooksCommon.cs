// Stand-in for eMPendium's Books.Common library: only the members that the book module calls.
using CommonModule;
using PluginBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Books.Common.Configuration
{
    public abstract class AssemblyConfiguration
    {
        protected string _assemblyName;
        protected bool _isBookModule;
        protected Image _largeIcon;
        protected Image _smallIcon;
        protected Image _extraLargeIcon;
        protected string _description;
        protected int _orderNr;
        protected int _moduleId;
        protected bool _showInMainMenu;

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public abstract BookMainPanel GetMainModule();

        public abstract string GetLicenceString();

        public abstract List<SearchHit> GetSearchHits(string query);

        public abstract XElement GetTemplateSchema();
    }
}

namespace Books.Common.HelperClasses
{
    public static class EnumDescription
    {
        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}

namespace Books.Common
{
    public unsafe struct BookSearchResult
    {
        public sbyte* UrlPtr;
        public sbyte* TitlePtr;
    }

    public struct ChapterInfo
    {
    }

    public struct MultimediaInfo
    {
    }

    public abstract class CommonBooksManager
    {
        [DllImport("server_dll", EntryPoint = "InitServer", CharSet = CharSet.Ansi)]
        static extern bool InitServer();

        public abstract bool BEndServer();

        public abstract bool BGetNextChapterParentID(ref int position, ref uint ID);

        public abstract bool BBookSearch(string strPhrase, ref bool needReindex);

        public abstract bool BGetNextBookSearchResult(ref int position, ref BookSearchResult result);

        public abstract void BDeleteBookSearchResults();

        public abstract void BRebuildIndex();

        public abstract bool BGetIndexingProgress(ref int type, ref int position, ref int maxPosition);

        public abstract void BBreakIndexing();

        public abstract int BOOKID { get; }

        public abstract string AssemblyName { get; }

        public abstract string FIRST_PAGE { get; }

        public static bool SynchronizedInitServer()
        {
            lock (NativeMethods.SynchronisationObject)
            {
                return InitServer();
            }
        }
    }

    public class RebuildIndexDialog : Form
    {
        private CommonBooksManager _booksManager;
        private ProgressBar _progressBar = new ProgressBar();
        private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        private Thread _thread;

        public RebuildIndexDialog(CommonBooksManager booksManager)
        {
            _booksManager = booksManager;
            Text = "Przebudowa indeksu wyszukiwania";
            ClientSize = new Size(360, 40);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            _progressBar.SetBounds(10, 10, 340, 20);
            Controls.Add(_progressBar);
            _timer.Interval = 50;
            _timer.Tick += OnTimerTick;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _thread = new Thread(_booksManager.BRebuildIndex);
            _thread.Start();
            _timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            int type = 0;
            int position = 0;
            int maxPosition = 0;
            if (_booksManager.BGetIndexingProgress(ref type, ref position, ref maxPosition))
            {
                _progressBar.Maximum = maxPosition;
                _progressBar.Value = position;
            }

            if (!_thread.IsAlive)
            {
                Close();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _timer.Stop();
            if (_thread.IsAlive)
            {
                _booksManager.BBreakIndexing();
                _thread.Join();
            }

            base.OnFormClosing(e);
        }
    }
}
