// Stand-in for eMPendium's PluginBase library: only the members that the book module calls.
using System.Windows.Forms;

namespace PluginBase
{
    public class SearchHit
    {
        private string _description;
        private string _url;

        public SearchHit(string description, string url, string context, int previousPosition, int position, int parentId)
        {
            _description = description;
            _url = url;
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
        }

        public static SearchHit CreateHeaderHit(string header, int position)
        {
            return new SearchHit(header, "", "", position, position, -1);
        }

        public static SearchHit CreateErrorHit(string message)
        {
            return new SearchHit(message, "", "", -1, -1, -1);
        }
    }

    public class BookMainPanel : UserControl
    {
    }
}
