/*
 * Walks the app-wide VisualSourceList resource in order and asks each entry to load its thumbnail.
 */
using System;
using System.Windows;

namespace telviVel
{
    class Work
    {
        public int Total = 0;
        public int Index = 0;

        public VisualSourceList vl = null;

        public void DoWork()
        {
            // Get the VisualSourceList from the App resources.
            vl = (VisualSourceList)App.Current.Resources["VisualSourceList"];
            // Count is captured once before the loop, so entries added while thumbnails load are
            // not reached.
            Total = vl.Count;
            Index = 0;
            while (Index < Total)
            {
                // Load the thumbnail.
                vl[Index].ThumbLoad();
                Index++;
            }

        }
    }
}
