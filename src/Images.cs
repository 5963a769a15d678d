using System.Drawing;

namespace Book25Module
{
    // Blank placeholder icons of the book.
    public static class Images
    {
        /// <summary>
        /// These are static instances shared by every user, so disposing one breaks all later uses.
        /// </summary>
        public static Image book25_32 = new Bitmap(32, 32);
        public static Image book25_16 = new Bitmap(16, 16);
    }
}
